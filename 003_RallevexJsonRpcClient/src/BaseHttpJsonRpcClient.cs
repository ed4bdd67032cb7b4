/*
 * Sends each JSON-RPC call as a single HTTP POST. DoRequest builds the target URL through ErtPath
 * and lets the subclass configure the request in InitRequest. It then writes the JSON as the UTF-8
 * request body and reads the whole response body back as a UTF-8 string. Subclasses only supply
 * request setup; the send and receive steps are fixed.
 */
namespace Rallevex.JsonRpc.Client {
    using System.Net;
    using System.IO;
    using System.Text;

    /// <summary>基于HTTP的JsonRpc客户端基类</summary>
    public abstract class BaseHttpJsonRpcClient : JsonRpcClient {
        
        private readonly string mUrl;

        /// <summary>初始化HttpWebRequest对象创建和发送HTTP请求</summary>
        protected abstract void InitRequest(HttpWebRequest request);

        /// <summary>构造</summary>
        /// <param name="url">指向JsonRpcServer的URL</param>
        /// <param name="protocol">通讯协议</param>
        protected BaseHttpJsonRpcClient(string url, Protocol protocol)
            : base(protocol) {

            mUrl = url;
        }

        protected sealed override string DoRequest(string method, string json) {
            // Under Protocol.Zero the first path segment of the method picks the endpoint; under
            // any other protocol mUrl is used unchanged.
            var finalUrl = ErtPath.NormalizeRestUrl(Protocol, mUrl, method);
            var request = (HttpWebRequest)WebRequest.Create(finalUrl);
            // Runs before SendRequest, so the subclass settings are in place before the request
            // stream is opened.
            InitRequest(request);

            SendRequest(json, request);
            using (var response = request.GetResponse()) {
                return ReadResponse(response);
            }
        }

        private static void SendRequest(string json, HttpWebRequest request) {
            // With write buffering off, ContentLength must be set before GetRequestStream, so it
            // is taken from the encoded byte count and not from the string length.
            request.AllowWriteStreamBuffering = false;
            request.Method = "POST";
            var buffer = Encoding.UTF8.GetBytes(json);
            request.ContentLength = buffer.Length;
            using (var stream = request.GetRequestStream()) {
                stream.Write(buffer, 0, buffer.Length);
            }
        }

        private static string ReadResponse(WebResponse response) {
            using (var stream = response.GetResponseStream()) {
                using (var reader = new StreamReader(stream, Encoding.UTF8)) {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
