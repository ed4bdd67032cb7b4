/*
 * Exposes one RPC that runs several JSON-RPC requests in a single call. Register binds a handler
 * at the absolute path sbin/batch/Call. ProcessRequest takes a string array of request JSON texts.
 * It wraps each text in a BatchRpcRequest/BatchRpcResponse pair that carries the outer call's
 * headers and sends it through RpcRuntime.Process. It then returns the collected response texts
 * under the outer request's ID.
 */
using System;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.Ert;

namespace Rallevex.EnterpriseServices.JsonRpc {
    [Rpc(RpcFlags.Default)]
    [ErtPath("/sbin/batch")]
    internal sealed class BatchRpcHandler : IRpcHandler {
        public static void Register() {
            // Passing true makes the builder produce an absolute path, so the handler is
            // registered from the tree root.
            var bld = new ErtPathBuilder(true); // use absolute path
            bld.Append("sbin/batch/Call");
            RpcRuntime.RegisterHandler(bld.ToString(), new BatchRpcHandler());
        }

        /// <summary>
        /// Wraps one inner request so it can go through the normal RPC pipeline with the outer
        /// call's headers. The server (Rallevex.Server) wraps each HTTP request in it too.
        /// </summary>
        internal sealed class BatchRpcRequest : IRpcRequest {
            /// <summary>
            /// This is the outer call's header dictionary itself, passed through unchanged.
            /// </summary>
            readonly IDictionary<string, string> mHeaders;
            readonly string mJson;

            public BatchRpcRequest(string json, IDictionary<string, string> headers) {
                this.mJson = json;
                this.mHeaders = headers;
            }


            public IDictionary<string, string> Headers { get { return this.mHeaders; } }
            public string Json { get { return this.mJson; } }
        }
        /// <summary>
        /// Carries an inner call's response: the pipeline sets Json, and the header dictionary is
        /// shared with the outer call.
        /// </summary>
        internal sealed class BatchRpcResponse : IRpcRespose {
            readonly IDictionary<string, string> mHeaders;
            public BatchRpcResponse(IDictionary<string, string> headers) {
                this.mHeaders = headers;
            }
            public IDictionary<string, string> Headers { get { return this.mHeaders; } }
            /// <summary>
            /// RpcRuntime.Process writes the inner result here, and DoCall reads it back
            /// afterwards.
            /// </summary>
            public string Json { get; set; }
        }

        /// <summary>
        /// Runs one inner request text through the full RPC pipeline and returns the response JSON
        /// it produced.
        /// </summary>
        private static string DoCall(
            IDictionary<string, string> requestHeaders,
            IDictionary<string, string> responseHeaders,
            string s) {
            var req = new BatchRpcRequest(s, requestHeaders);
            var resp = new BatchRpcResponse(responseHeaders);
            RpcRuntime.Process(req, resp);
            return resp.Json;
        }

        public void ProcessRequest(RpcContext context) {
            var req = context.Request;
            // The single argument is the array of request texts, as ArgumentTypes declares.
            var requests = (string[])req.Args[0];
            var responses = new string[requests.Length];
            // Calls run one after another, and responses[i] answers requests[i]. An empty array
            // gives an empty response array.
            for (int i = 0; i != requests.Length; ++i) {
                // Every inner call gets the same two header dictionaries, so a header written by
                // one inner call is visible to the ones after it.
                responses[i] = DoCall(context.RequestHeaders, context.ResponseHeaders, requests[i]);
            }
            context.Response = new Response(req.ID, responses, null);
        }

        public IEnumerable<IRpcType> ArgumentTypes {
            get {
                return new[]{
                    RpcType.Parse(typeof(string[])),
                };
            }
        }

        public IRpcType ReturnType {
            get {
                return RpcType.Parse(typeof(string[]));
            }
        }

        public RpcFlags Flags {
            get {
                // The batch entry point itself skips authentication. This property returns
                // SkipAuth, not the Default flag named on the class attribute.
                return RpcFlags.SkipAuth;
            }
        }

        public IEnumerable<Rallevex.Utils.IMetadata> Meta {
            get {
                return Rallevex.Utils.Collections.EnumerableUtil.Null<Rallevex.Utils.IMetadata>();
            }
        }
    }
}
