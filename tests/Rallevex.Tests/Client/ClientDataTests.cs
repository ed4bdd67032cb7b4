extern alias client;

using client::Rallevex.JsonRpc.Client.Data;
using Xunit;

namespace Rallevex.Tests.Client
{
    public class ClientDataTests
    {
        // The sum row written by TableRpcType is checked in RpcTypeTests, whose table already has one.
        [Fact]
        public void GetOrdinalGivesTheColumnsPosition()
        {
            DFDataTable table = new DFDataTable();
            table.Columns.Add(new DFDataColumn("a", "int"));
            table.Columns.Add(new DFDataColumn("b", "str"));
            table.Columns.Add(new DFDataColumn("c", "int"));
            Assert.Equal(new[] { 0, 2 }, new[] { table.GetOrdinal("a"), table.GetOrdinal("c") });
        }
    }
}
