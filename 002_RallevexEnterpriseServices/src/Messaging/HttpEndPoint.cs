/*
 * Delivers raw message bytes to a fixed handler URL through an injected IHttpClient, making each
 * request URL distinct.
 */
using System;

namespace Rallevex.EnterpriseServices.Messaging
{
    sealed class HttpEndPoint : IEndPoint
    {
        readonly string mUrl;
        readonly IHttpClient mClient;
        public HttpEndPoint(string handlerUrl, IHttpClient httpClient)
        {
            this.mUrl = handlerUrl;
            this.mClient = httpClient;
        }

        public byte[] Send(byte[] msg)
        {
            // attach uid to url to prevent caching
            var url = mUrl + "?uid=" + DateTime.Now.Ticks;
            // The handler URL must not already hold a query string, because ?uid= is appended as
            // is.
            return mClient.Post(url, msg);
        }
    }
}
