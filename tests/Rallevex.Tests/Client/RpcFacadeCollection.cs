extern alias client;

using client::Rallevex.JsonRpc.Client;
using Xunit;

namespace Rallevex.Tests.Client
{
    /// <summary>
    /// Tests that go through RpcFacade, whose client and login state are process-wide: they run one at a time, after
    /// RpcFacade.Init against the server of this test run (TestServer).
    /// </summary>
    [CollectionDefinition("RpcFacade")]
    public sealed class RpcFacadeCollection : ICollectionFixture<RpcFacadeCollection.Init>
    {
        public const string Rpcs = "/Rallevex/Tests/Client/ClientRpcs/";

        public sealed class Init
        {
            public Init()
            {
                RpcFacade.Init(TestServer.Url, "Rallevex.Tests");
            }
        }
    }
}
