using System.Net;

namespace Rallevex.JsonRpc.Client
{
    /// <summary>
    /// The HTTP client. It keeps the session cookie the server sets at login, so later calls run
    /// in that session.
    /// </summary>
    public class HttpJsonRpcClient : BaseHttpJsonRpcClient
    {
        private static string mAppName;
        private readonly CookieContainer mCookies = new CookieContainer();

        public HttpJsonRpcClient(string url, Protocol protocol)
            : base(url, protocol)
        {
        }

        /// <summary>
        /// Sent as the User-Agent of every request.
        /// </summary>
        public static void SetAppName(string appName)
        {
            mAppName = appName;
        }

        protected override void InitRequest(HttpWebRequest request)
        {
            request.CookieContainer = mCookies;
            request.UserAgent = mAppName;
        }
    }
}
