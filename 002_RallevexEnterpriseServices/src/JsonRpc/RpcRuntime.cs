/*
 * Handles one JSON-RPC exchange end to end. It reads the request JSON and parses it into a
 * Request, then looks up the handler registered for its method and lets it fill an RpcContext. The
 * Response is then written back as JSON using the handler's return type. Parse failures and
 * handler exceptions become a Response with an Error code, using the id from the request or one
 * recovered from the raw text. Handlers registered with RegisterHandler live in the ERT tree, and
 * an optional filter factory can wrap whatever handler is looked up.
 */
using System;

using Rallevex.Utils;
using Rallevex.EnterpriseServices.Ert;

namespace Rallevex.EnterpriseServices.JsonRpc
{
    /// <summary>
    /// 该类用于完成解析处理请求和处理错误和异常情形
    /// </summary>
    public static class RpcRuntime
    {
        /// <summary>
        /// Id used in responses when the request id cannot be read.
        /// </summary>
        private const int UNKNOWN_REQUEST_ID = -1;
        private static Logger mLogger;
        /// <summary>
        /// Optional wrapper applied to each looked-up handler; null means none.
        /// </summary>
        private static Func<IRpcHandler, IRpcHandler> mFilterFactory;

        static RpcRuntime()
        {
            mLogger = new Rallevex.Utils.Logger("RpcRuntime");

            // Runs once before RpcRuntime is first used, so the batch handler is registered before
            // any request is processed.
            BatchRpcHandler.Register();
        }

        public static void Process(IRpcRequest rpcRequest, IRpcRespose rpcResponse)
        {
            mLogger.Info("Begin process request: " + rpcRequest.Json);

            // 解析请求信息，如果失败，返回错误的请求响应
            Request request;
            IRpcType returnType;
            // ParseRequest returns null on success, so ProcessRequest runs only for a parsed
            // request; on failure, request stays null and returnType stays VoidRpcType.
            Response response = ParseRequest(rpcRequest.Json, out request, out returnType) ??
                                ProcessRequest(rpcRequest, rpcResponse, request, out returnType);

            // Response 不能为 null
            PCheck.IsNotNull(response, "IRpcRequest should set RpcContext.Response");

            // 如果转换成功，请求中的 ID 和对应的请求 ID 应该相同
            PCheck.Assert(request == null || response.ID == request.ID);

            // The response serializer is chosen from the handler's return type, or from
            // VoidRpcType when no handler finished.
            rpcResponse.Json = RpcType.ToJson(RpcTypes.ResponseRpcType.Get(returnType), response);

            mLogger.Info("End process request, response is: " + rpcResponse.Json);
        }

        /// <summary>
        /// Needs a parsed request: request.Method and request.ID are read without a null check.
        /// </summary>
        private static Response ProcessRequest(IRpcRequest rpcRequest, IRpcRespose rpcResponse, Request request, out IRpcType returnType)
        {
            // 处理请求
            var context = new RpcContext(request, rpcRequest.Headers, rpcResponse.Headers);

            try {
                IRpcHandler handler = GetHandler(request.Method);
                handler.ProcessRequest(context);
                returnType = handler.ReturnType;

                return context.Response;
            }
            catch (System.Reflection.TargetInvocationException e) {
                // Exceptions thrown from a reflectively invoked method arrive wrapped in
                // TargetInvocationException; the inner exception is the one reported.
                returnType = RpcType.VoidRpcType;
                return HandleServerException(request.ID, rpcRequest.Json, e.InnerException);
            }
            catch (Exception e) {
                returnType = RpcType.VoidRpcType;
                return HandleServerException(request.ID, rpcRequest.Json, e);
            }
        }

        private static Response ParseRequest(string json, out Request request, out IRpcType returnType)
        {
            request = null;
            returnType = RpcType.VoidRpcType;

            // Blank or whitespace input gets code 405 with id -1, without any parse attempt.
            if (string.IsNullOrWhiteSpace(json)) {
                return RpcRuntime.HandleRequestFormatException(UNKNOWN_REQUEST_ID, 405);
            }

            // 解析请求的参数
            try {
                request = (Request)RpcType.FromJson(RpcTypes.RequestRpcType.Default, json);
            }
            catch (RequestFormatException e) {
                // A RequestFormatException supplies its own code; any other parse failure is
                // logged and becomes code 400.
                return RpcRuntime.HandleRequestFormatException(ParseRequestID(json), e.Code);
            }
            catch (Exception e) {
                mLogger.Error("Error when parse jsonrpc request: " + e);
                return HandleRequestFormatException(ParseRequestID(json), 400);
            }

            return null;
        }

        private static Response HandleServerException(int id, string json, Exception e)
        {
            var requestFormatException = e as RequestFormatException;

            // A RequestFormatException thrown while handling is answered like a parse error, with
            // its code and without the server-error log.
            if (requestFormatException != null) {
                return HandleRequestFormatException(id, requestFormatException.Code);
            }

            // 该类异常应在 RpcHandler 中处理，
            // 因此如到达本处，应记录服务端异常
            mLogger.Error("Server error when process request: " + json);

            // Other errors become 500 with their message; the full exception text is only logged.
            return HandleOtherExceptions(id, e);
        }

        /// <summary>
        /// 设置 Rpc 方法调用工厂
        /// </summary>
        /// <param name="factory">
        /// 新的工厂，原工厂将通过该工厂创建出
        /// 调用 null 设置为默认工厂
        /// </param>
        public static void SetFilterFactory(Func<IRpcHandler, IRpcHandler> factory)
        {
            // null clears the factory, so GetHandler returns the looked-up handler unchanged.
            mFilterFactory = factory;

            // Registers a reset callback that sets the factory back to null.
            ResetUtil.Add(() => {            
                mFilterFactory = null;
            });
        }

        internal static void RegisterHandler(string path, IRpcHandler handler)
        {
            // Handler entries are created under the current root at the given path and tagged
            // "rpc".
            Entry.CreateEntry(path, Entry.CurrentRoot, handler, "rpc");
        }

        // 将其他异常转成 Response 错误响应
        private static Response HandleOtherExceptions(int id, Exception e)
        {
            mLogger.Error("Unhandled exception: " + e);
            // Code 500, with the message from the exception and no error data.
            var error = new Error(500, e.Message, null);
            return new Response(id, null, error);
        }

        private static Response HandleRequestFormatException(int id, int code)
        {
            // The message text comes from Error.GetMessageForCode for the given code.
            return new Response(id, result: null, error: new Error(code, Error.GetMessageForCode(code), null));
        }

        /// <summary>
        /// 取得指定方法请求的处理器
        /// </summary>
        private static IRpcHandler GetHandler(string method)
        {
            IRpcHandler handler = Helper.GetRpcHandler(method);

            if (mFilterFactory != null) {
                // The factory receives the resolved handler, and its result is the handler that
                // runs.
                handler = mFilterFactory(handler);
            }

            return handler;
        }

        /// <summary>
        /// 解析出 id，注意 RequestFormat 不一定是正确要求的格式
        /// </summary>
        private static Int32 ParseRequestID(String json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return UNKNOWN_REQUEST_ID;

            // Scans the raw text, since it may not be valid JSON; only an "id": key followed later
            // by a comma is recognised.
            int idIndex = json.IndexOf("\"id\":", StringComparison.Ordinal);
            if (idIndex == -1)
                return UNKNOWN_REQUEST_ID;

            idIndex += "\"id\":".Length;

            int commaIndex = json.IndexOf(',', idIndex);
            if (commaIndex == -1)
                return UNKNOWN_REQUEST_ID;

            int id;
            // E.g. {"id":7,"method":"x"} yields "7" and id 7, and "id": 12 , also gives 12 because
            // int.TryParse allows surrounding whitespace. A quoted id, or {"method":"x","id":7}
            // with no later comma, gives -1.
            if (!int.TryParse(json.Substring(idIndex, commaIndex - idIndex), out id))
                return UNKNOWN_REQUEST_ID;

            return id;
        }
    }
}
