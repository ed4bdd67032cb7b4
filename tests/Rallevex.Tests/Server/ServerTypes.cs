using System;
using Rallevex.EnterpriseServices.BusinessInterfaces;
using Rallevex.EnterpriseServices.JsonRpc;

namespace Rallevex.Tests.Server
{
    /// <summary>Served at /Rallevex/Tests/Server/ServerRpcs/...</summary>
    [Rpc]
    public static class ServerRpcs
    {
        [Rpc]
        public static ServerPoint Move(ServerPoint point, int dx)
        {
            point.X += dx;
            return point;
        }

        [Rpc]
        public static void Fail(string message)
        {
            throw new InvalidOperationException(message);
        }
    }

    [RpcObject]
    public sealed class ServerPoint
    {
        public int X { get; set; }
        public string Name { get; set; }
    }

    // BCWrapClassGenerator takes only top-level public interfaces and classes.
    [BusinessInterface(typeof(ServerBL))]
    public interface IServerBL
    {
        [Rpc]
        string Echo(string text);
    }

    [Transaction(TransactionOption.Disabled)]
    public class ServerBL : BusinessClass, IServerBL
    {
        public string Echo(string text)
        {
            return text;
        }
    }
}
