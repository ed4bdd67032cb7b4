/*
 * Checks the client's type strings. Parse maps them to CLR types, and the IRpcType it returns
 * writes values as JSON and reads them back. ToJson writes through a JsonWriter over a
 * StringWriter, and FromJson reads from a ForwardReader moved onto its first token. The cases
 * cover tuples as arrays, dictionaries as objects, the object type carrying its type string,
 * ObjectMeta reading, and tables with a sum row.
 */
extern alias client;

using System;
using System.Collections.Generic;
using System.IO;
using client::Rallevex.Json;
using client::Rallevex.JsonRpc.Client;
using client::Rallevex.JsonRpc.Client.Data;
using Xunit;

namespace Rallevex.Tests.Client
{
    public class RpcTypeTests
    {
        private readonly CannedJsonRpcClient mClient = new CannedJsonRpcClient();

        private static string ToJson(IRpcType rpcType, object val)
        {
            var sw = new StringWriter();
            using (var writer = new JsonWriter(sw))
            {
                rpcType.ToJson(writer, val);
            }
            return sw.ToString();
        }

        private static object FromJson(IRpcType rpcType, string json)
        {
            var reader = new ForwardReader(json);
            reader.Next();
            return rpcType.FromJson(reader);
        }

        /// <summary>
        /// Value types map to their nullable forms (int → int?, bool → bool?, entitykey → long?),
        /// and str stays string, also inside lists and dictionaries.
        /// </summary>
        [Theory]
        [InlineData("[int]", typeof(List<int?>))]
        [InlineData("{str:{str:bool}}", typeof(Dictionary<string, Dictionary<string, bool?>>))]
        [InlineData("(int,{str:[str]},(long,datetime))", typeof(Tuple<int?, Dictionary<string, List<string>>, Tuple<long?, DateTime?>>))]
        [InlineData("entitykey", typeof(long?))]
        public void ParseMapsTypeStringsToClrTypes(string rpcType, Type expected)
        {
            Assert.Equal(expected, mClient.Parse(rpcType).Type);
        }

        /// <summary>
        /// A dictionary keyed by int and an unknown type name both end in a JsonRpcException rather
        /// than a fallback type.
        /// </summary>
        [Theory]
        [InlineData("{int:str}")]
        [InlineData("integer")]
        public void ParseRejectsUnknownTypeStrings(string rpcType)
        {
            Assert.Throws<JsonRpcException>(() => mClient.Parse(rpcType));
        }

        [Fact]
        public void TupleTravelsAsArrayAndBack()
        {
            var rpcType = mClient.Parse("(int,str,[double])");
            var val = Tuple.Create((int?)7, "a", new List<double?> { 1.5, null });

            string json = ToJson(rpcType, val);

            // The tuple is written as a positional array, and a null list element stays null.
            Assert.Equal("[7,\"a\",[1.5,null]]", json);
            Assert.Equal(val, FromJson(rpcType, json));
        }

        [Fact]
        public void DictOfListsTravelsAsObjectAndBack()
        {
            var rpcType = mClient.Parse("{str:[int]}");
            var val = new Dictionary<string, List<int?>> { { "a", new List<int?> { 1, null } }, { "b", new List<int?>() } };

            string json = ToJson(rpcType, val);

            // Dictionary keys become object member names, and the empty list is written as [].
            Assert.Equal("{\"a\":[1,null],\"b\":[]}", json);
            var back = (Dictionary<string, List<int?>>)FromJson(rpcType, json);
            Assert.Equal(val["a"], back["a"]);
            Assert.Empty(back["b"]);
        }

        [Fact]
        public void ObjectCarriesItsTypeString()
        {
            var rpcType = mClient.Parse("object");

            // A value of the object type is wrapped as {"t": type string, "v": value}, so a reader
            // can tell which type to parse.
            Assert.Equal("{\"t\":\"[str]\",\"v\":[\"x\"]}", ToJson(rpcType, new List<string> { "x" }));
            // The datetime value is seconds since the Unix epoch: 1577923200 = 1577836800
            // (2020-01-01) + 86400, hence 2020-01-02.
            Assert.Equal(new DateTime(2020, 1, 2), FromJson(rpcType, "{\"t\":\"datetime\",\"v\":\"\\\\/datetime(1577923200)\\\\/\"}"));
        }

        [Fact]
        public void ObjectMetaSkipsUnknownKeysAndReadsDefaultsByPropertyType()
        {
            var json = "{\"name\":\"Order\",\"extra\":{\"k\":[1,{\"z\":[]}]},"
                + "\"props\":[{\"name\":\"Qty\",\"type\":\"int\",\"defaultvalue\":3},{\"name\":\"Tags\",\"type\":\"[str]\",\"defaultvalue\":[]}]}";

            // The "extra" member holds nested arrays and objects that must be skipped whole. Each
            // defaultvalue is read with its own property's type: 3 as int, [] as a list of
            // strings.
            var meta = (RpcObjectMeta)FromJson(mClient.Parse("/sbin/RpcObjectMeta"), json);

            Assert.Equal("Order", meta.Name);
            Assert.Equal(3, meta.Properties[0].DefaultValue);
            Assert.Equal(new List<string>(), meta.Properties[1].DefaultValue);
        }

        [Fact]
        public void TableReadsAndWritesColumnsRowsAndSumRow()
        {
            var rpcType = mClient.Parse("table");
            // The text is left unclosed so that the same prefix serves as input and as expected
            // output, with the sumrow member and closing brace added to both.
            var json = "{\"_meta\":[{\"name\":\"A\",\"type\":\"int\"},{\"name\":\"B\",\"type\":\"str\"}],\"rows\":[[1,\"x\"],[2,null]]";

            var table = (DFDataTable)FromJson(rpcType, json + ",\"sumrow\":[3,null]}");

            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("x", table.Rows[0][1]);
            Assert.Equal(3, table.SumRow[0]);
            // Writing the table back reproduces the input exactly: the _meta columns, the rows
            // (the null included), then the sum row.
            Assert.Equal(json + ",\"sumrow\":[3,null]}", ToJson(rpcType, table));
        }
    }
}
