extern alias client;

using System.Collections.Generic;
using client::Rallevex.JsonRpc.Client;

namespace Rallevex.Tests.Client
{
    /// <summary>
    /// A client whose transport answers each method with a canned response text and records what
    /// was sent.
    /// </summary>
    public sealed class CannedJsonRpcClient : JsonRpcClient
    {
        public readonly Dictionary<string, string> Responses = new Dictionary<string, string>();
        public readonly List<string> Sent = new List<string>();

        public CannedJsonRpcClient()
            : base(Protocol.Zero)
        {
        }

        protected override string DoRequest(string method, string json)
        {
            Sent.Add(json);
            return Responses[method];
        }
    }
}
