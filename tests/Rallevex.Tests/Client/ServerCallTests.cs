/*
 * Calls the ClientRpcs methods on the test server through RpcFacade. It checks that each result
 * comes back as the CLR type asked for, and that server failures arrive as a JsonRpcException with
 * the server's code and message. Being in the RpcFacade collection, these tests run after
 * RpcFacade.Init and one at a time with the other facade users.
 */
extern alias client;

using System;
using System.Collections.Generic;
using client::Rallevex.JsonRpc.Client;
using client::Rallevex.JsonRpc.Client.Data;
using Rallevex.Tests.Utils;
using Xunit;

namespace Rallevex.Tests.Client
{
    /// <summary>RpcFacade.Call against the running server: typed results, and the server's errors.</summary>
    [Collection("RpcFacade")]
    public class ServerCallTests
    {
        private const string Rpcs = RpcFacadeCollection.Rpcs;

        [Fact]
        public void ScalarsComeBackTyped()
        {
            Assert.Equal(5, RpcFacade.Call<int>(Rpcs + "Add", 2, 3));
            // A non-ASCII character checks that the text survives the round trip unchanged.
            Assert.Equal("a中", RpcFacade.Call<string>(Rpcs + "Concat", "a", "中"));
            // One day after 31 January is 1 February; the time of day 08:30 is kept.
            Assert.Equal(new DateTime(2020, 2, 1, 8, 30, 0), RpcFacade.Call<DateTime>(Rpcs + "AddDays", new DateTime(2020, 1, 31, 8, 30, 0), 1));
        }

        [Fact]
        public void ListsDictionariesAndTuplesComeBackTyped()
        {
            // List elements come back as int?, matching the nullable mapping of int.
            Assert.Equal(new int?[] { 3, 4 }, RpcFacade.Call<List<int?>>(Rpcs + "Range", 3, 2));
            Dictionary<string, List<int?>> parity = RpcFacade.Call<Dictionary<string, List<int?>>>(Rpcs + "Parity", new List<int?> { 1, 2, 3 });
            Assert.Equal(new int?[] { 1, 3 }, parity["odd"]);
            Assert.Equal(new int?[] { 2 }, parity["even"]);
            Assert.Equal(Tuple.Create((int?)3, "ABC"), RpcFacade.Call<Tuple<int?, string>>(Rpcs + "Measure", "abc"));
        }

        [Fact]
        public void MoneyLookupValueAndEntityKeyTravelAsTheirNumbers()
        {
            MoneyTests.EnsureInit();
            // Half takes Money<MoneyTests.Rmb>, so the money setup is ensured before the call; 7.5
            // / 2 = 3.75.
            Assert.Equal(3.75m, RpcFacade.Call<decimal>(Rpcs + "Half", 7.5m));
            // The lookup travels as one int with type 7 in the upper 16 bits and the index in the
            // lower 16; NextLookup raises the index from 1 to 2.
            Assert.Equal((7 << 16) | 2, RpcFacade.Call<int>(Rpcs + "NextLookup", (7 << 16) | 1));
            // The entity key travels as its long; NextKey adds one, so the low part goes from 7 to
            // 8.
            Assert.Equal((65L << 38) + 8, RpcFacade.Call<long>(Rpcs + "NextKey", (65L << 38) + 7));
        }

        [Fact]
        public void TableComesWithItsColumnsAndRows()
        {
            DFDataTable table = RpcFacade.Call<DFDataTable>(Rpcs + "Stock", new List<string> { "nut", "bolt" });

            // The server columns were declared with typeof(string) and typeof(int), which reach
            // the client as str and int.
            Assert.Equal(new[] { "str", "int" }, new[] { table.Columns["Item"].FieldRpcType, table.Columns["Qty"].FieldRpcType });
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("bolt", table.Rows[1]["Item"]);
            // Quantities are 1-based positions, so the second item, bolt, has Qty 2.
            Assert.Equal(2, table.Rows[1]["Qty"]);
        }

        [Theory]
        [InlineData("Fail", new object[] { "no luck" }, 500, "no luck")]
        [InlineData("NoSuchMethod", new object[0], 404, "Method not found")]
        [InlineData("Whoami", new object[0], 401, "Not authenticated")]
        public void ServerErrorsAreThrownWithTheirCodes(string method, object[] args, int code, string message)
        {
            // Fail's exception arrives as 500 with its message, an unknown method as 404, and
            // Whoami with nobody signed in as 401.
            JsonRpcException e = Assert.Throws<JsonRpcException>(() => RpcFacade.Call<object>(Rpcs + method, args));

            Assert.Equal(code, e.Code);
            Assert.Equal(message, e.Message);
        }
    }
}
