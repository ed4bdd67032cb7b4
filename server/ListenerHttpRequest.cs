using System.IO;
using System.Net;
using Rallevex.EnterpriseServices.Messaging;

namespace Rallevex.Server
{
    /// <summary>
    /// One messaging request to HttpServerPoint: its body in, the reply's body out.
    /// </summary>
    internal sealed class ListenerHttpRequest : IHttpRequest
    {
        private readonly HttpListenerContext mContext;

        public ListenerHttpRequest(HttpListenerContext context)
        {
            mContext = context;
        }

        public Stream GetRequestStream()
        {
            return mContext.Request.InputStream;
        }

        public Stream GetResponseStream()
        {
            mContext.Response.ContentType = "text/xml; charset=utf-8";
            return mContext.Response.OutputStream;
        }
    }
}
