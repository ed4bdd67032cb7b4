/*
 * Builds RpcObject, ManyList and NamedValue from the metadata and definitions of the running test
 * server, sends them to ClientRpcs, and checks either what comes back or what the server saw.
 * Running in the RpcFacade collection means the facade's client is already set up.
 */
extern alias client;

using client::Rallevex.JsonRpc.Client;
using client::Rallevex.JsonRpc.Client.Data;
using Xunit;

namespace Rallevex.Tests.Client
{
    /// <summary>RpcObject, ManyList and NamedValue built from the running server's metas and definitions.</summary>
    [Collection("RpcFacade")]
    public class ServerObjectTests
    {
        private const string Rpcs = RpcFacadeCollection.Rpcs;

        [Fact]
        public void RpcObjectFromTheServerMetaTravelsBothWays()
        {
            // No client is passed, so the object is built through the facade from the server's
            // ClientPoint meta.
            RpcObject point = new RpcObject("/Rallevex/Tests/Client/ClientPoint");
            point.Set("X", 1);
            dynamic dynamicPoint = point;
            // Setting a member through dynamic has the same effect as Set, so Name reaches the
            // server too.
            dynamicPoint.Name = "a";

            RpcObject moved = RpcFacade.Call<RpcObject>(Rpcs + "Move", point, 2);

            // Move added 2 to the X of 1 and sent the same point back.
            Assert.Equal(3, moved.Get<int>("X"));
            Assert.Equal("a", (string)((dynamic)moved).Name);
        }

        [Fact]
        public void ManyListChangesReachTheServerGroupedByState()
        {
            // The server sends two loaded lines, Qty 1 and 2.
            ManyList lines = RpcFacade.Call<ManyList>(Rpcs + "Lines");
            RpcObject added = new RpcObject("/Rallevex/Tests/Client/ClientLine");
            added.Set("Qty", 7);

            lines[0].Set("Qty", 5);
            lines.RemoveAt(1);
            lines.Add(added);

            // The edited first line is modified (5), the removed second one is deleted (2), and
            // the added one is new (7). "all" lists the remaining items, here 7 then 5.
            Assert.Equal("new 7; modified 5; deleted 2; all 7,5", RpcFacade.Call<string>(Rpcs + "Changes", lines));
        }

        [Fact]
        public void NamedValueTakesItsNameFromTheServerDefinition()
        {
            // NamedValueLookupTests' settings (TestServer).
            NamedValue red = NamedValue.Create("/Rallevex/Tests/Utils/Color", 1);

            // NextColor raises the value from 1 to 2, and the reply's name comes from the server
            // definition.
            NamedValue next = RpcFacade.Call<NamedValue>(Rpcs + "NextColor", red);

            Assert.Equal("Red", red.Name);
            Assert.Equal("Green", next.Name);
        }
    }
}
