/*
 * Per-call state handed to an IRpcHandler: the parsed request, the transport's request and
 * response header dictionaries, and the Response slot the handler fills. RpcRuntime reads Response
 * back after ProcessRequest returns and asserts it is not null.
 */
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.JsonRpc
{
    public sealed class RpcContext
    {
        private readonly Request mRequest;
        /// <summary>
        /// The only mutable field; it stays null until a handler sets Response.
        /// </summary>
        private Response mResponse;
        private readonly IDictionary<string, string> mRequestHeaders;
        private readonly IDictionary<string, string> mResponseHeaders;

        public RpcContext(Request request, IDictionary<string, string> requestHeaders, IDictionary<string, string> responseHeaders)
        {
            mRequest = request;
            mRequestHeaders = requestHeaders;
            mResponseHeaders = responseHeaders;
        }

        public Request Request
        {
            get {
                return mRequest;
            }
        }

        public Response Response
        {
            get {
                return mResponse;
            }

            set {
                mResponse = value;
            }
        }

        public IDictionary<string, string> RequestHeaders
        {
            get {
                return mRequestHeaders;
            }
        }

        public IDictionary<string, string> ResponseHeaders
        {
            get {
                return mResponseHeaders;
            }
        }
    }
}
