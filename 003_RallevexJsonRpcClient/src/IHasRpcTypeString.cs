namespace Rallevex.JsonRpc.Client
{
    /// <summary>
    /// A client value that knows its own rpc type string, so it can be sent as "object".
    /// </summary>
    public interface IHasRpcTypeString
    {
        string TypeString { get; }

        Protocol Protocol { get; }
    }
}
