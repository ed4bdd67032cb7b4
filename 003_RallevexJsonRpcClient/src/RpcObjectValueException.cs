namespace Rallevex.JsonRpc.Client {
    /// <summary>宿主放回Object对象和成员与声明的元数据数据不一致</summary>
    public sealed class RpcObjectValueException : JsonRpcException {

        /// <summary>使用消息内容构造</summary>
        public RpcObjectValueException(string msg)
            : base(msg) {
        }
    }
}
