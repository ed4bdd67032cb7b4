/*
 * Tests the in-process server end to end over HTTP. Each test posts a JSON-RPC request through
 * TestServer.Post and compares the exact response text, so key order, spacing and escaping in the
 * replies matter. The calls cover ordinary methods of ServerRpcs and the /sbin system methods for
 * signatures, object meta, named values, lookups and batches. They also cover error codes for
 * malformed requests, a change notification delivered through DmoNotification, and a filter
 * factory that wraps handlers.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.DomainObjects2.Notification;
using Rallevex.EnterpriseServices.JsonRpc;
using Rallevex.Tests.Orm;
using Xunit;

namespace Rallevex.Tests.Server
{
    /// <summary>
    /// Each job over HTTP on loopback, against the server running in this process (TestServer).
    /// In the Database collection: the server's Dmo and DmoNotification are process-wide.
    /// </summary>
    [Collection("Database")]
    public class ServerTests
    {
        /// <summary>
        /// The method path prefix matches the namespace and class of ServerRpcs with dots written
        /// as slashes.
        /// </summary>
        private const string Rpcs = "/Rallevex/Tests/Server/ServerRpcs/";
        private const string Point = "/Rallevex/Tests/Server/ServerPoint";
        /// <summary>
        /// The expected meta of ServerPoint, shared by the meta and prepare tests: X is int with
        /// default 0, and Name is str.
        /// </summary>
        private const string PointMeta = "{\"name\":\"ServerPoint\",\"props\":[{\"name\":\"X\",\"type\":\"int\",\"defaultvalue\":0},{\"name\":\"Name\",\"type\":\"str\"}]}";

        /// <summary>
        /// args is spliced raw into the params array, so it must already be JSON, such as "\"hi\""
        /// for a string.
        /// </summary>
        private static string Call(string method, string args, string path = "Rest.aspx")
        {
            return TestServer.Post("{\"id\":1,\"method\":\"" + method + "\",\"params\":[" + args + "]}", path);
        }

        [Fact]
        public void ProcessesOneCall()
        {
            // Move with X = 1 and offset 2 answers X = 3 and keeps Name.
            Assert.Equal("{\"id\":1,\"result\":{\"X\":3,\"Name\":\"a\"}}", Call(Rpcs + "Move", "{\"X\":1,\"Name\":\"a\"},2"));
        }

        [Fact]
        public void GivesMethodSignatures()
        {
            Assert.Equal("{\"id\":1,\"result\":{\"ReturnType\":\"" + Point + "\",\"Arguments\":[\"" + Point + "\",\"int\"]}}",
                Call("/sbin/GetMethodSignature", "\"" + Rpcs + "Move\""));
        }

        [Fact]
        public void ServesSbinUnderEachSubsystemAsTheClientAsks()
        {
            // Posting /Rallevex/sbin/GetMethodSignature to O/Rallevex/Rest.aspx shows the system
            // methods are also reachable under a subsystem prefix.
            Assert.Equal("{\"id\":1,\"result\":{\"ReturnType\":\"void\",\"Arguments\":[\"str\"]}}",
                Call("/Rallevex/sbin/GetMethodSignature", "\"" + Rpcs + "Fail\"", "O/Rallevex/Rest.aspx"));
        }

        [Fact]
        public void PreparesAMethodWithTheMetaOfItsTypes()
        {
            // PrepareMethod answers three items: the signature, a map from each type path to its
            // meta, and an empty object.
            Assert.Equal("{\"id\":1,\"result\":[{\"ReturnType\":\"" + Point + "\",\"Arguments\":[\"" + Point + "\",\"int\"]},{\"" + Point + "\":" + PointMeta + "},{}]}",
                Call("/sbin/PrepareMethod", "\"" + Rpcs + "Move\""));
        }

        [Fact]
        public void GivesObjectMeta()
        {
            Assert.Equal("{\"id\":1,\"result\":" + PointMeta + "}", Call("/sbin/ObjectMeta/Get", "\"" + Point + "\""));
            // ObjectMeta/Prepare answers the meta followed by two empty objects.
            Assert.Equal("{\"id\":1,\"result\":[" + PointMeta + ",{},{}]}", Call("/sbin/ObjectMeta/Prepare", "\"" + Point + "\""));
        }

        [Fact]
        public void GivesNamedValueDefinitions()
        {
            // The server's namedvalues file (TestServer), masks included.
            Assert.Equal("{\"id\":1,\"result\":[{\"Value\":1,\"Name\":\"Red\",\"Masks\":[\"warm\"]},{\"Value\":2,\"Name\":\"Green\",\"Masks\":[\"cool\"]},{\"Value\":3,\"Name\":\"Blue\",\"Masks\":[\"cool\"]}]}",
                Call("/sbin/NamedValue/GetDefinition", "\"/Rallevex/Tests/Utils/Color\""));
        }

        [Fact]
        public void AWatcherHearsACommitThroughTheServer()
        {
            OrmDb.Tables(typeof(ServerNote));
            ServerNoteWatch watch = new ServerNoteWatch();
            DmoInfo.Get(typeof(ServerNote)).WatchChanges(OpTypes.Insert, watch);

            Assert.Equal("{\"id\":1,\"result\":null}", Call(Rpcs + "AddNote", "1"));
            // WaitAll runs before Seen is read, so the watcher has had the notification for the
            // insert that AddNote(1) made.
            DmoNotification.WaitAll();

            Assert.Equal(new[] { 1 }, watch.Seen);
        }

        [Fact]
        public void GivesLookupNamesets()
        {
            // NamedValueLookupTests' settings (TestServer).
            Assert.Equal("{\"id\":1,\"result\":[[7,[[1,\"pdf\"],[2,\"doc\"]]]]}", Call("/sbin/LookupValue/GetNameset", ""));
        }

        [Fact]
        public void RunsABatch()
        {
            // The batch takes requests as strings and answers a list of response strings in the
            // same order. The empty second request gets id -1 and error 405, while the first still
            // succeeds: Move of X = 1 by 1 gives X = 2.
            Assert.Equal("{\"id\":1,\"result\":[\"{\\\"id\\\":2,\\\"result\\\":{\\\"X\\\":2}}\",\"{\\\"id\\\":-1,\\\"result\\\":null,\\\"error\\\":{\\\"code\\\":405,\\\"message\\\":\\\"Empty request\\\"}}\"]}",
                Call("/sbin/batch/Call", "[\"{\\\"id\\\":2,\\\"method\\\":\\\"" + Rpcs + "Move\\\",\\\"params\\\":[{\\\"X\\\":1},1]}\",\"\"]"));
        }

        [Fact]
        public void BusinessInterfaceMethodsAreServed()
        {
            // Methods of the business interface IServerBL are served under the interface's own
            // path.
            Assert.Equal("{\"id\":1,\"result\":\"hi\"}", Call("/Rallevex/Tests/Server/IServerBL/Echo", "\"hi\""));
        }

        [Fact]
        public void TheFilterFactoryWrapsEveryHandler()
        {
            // The factory is process-wide, so it is reset to null in finally to keep other tests
            // from getting wrapped handlers.
            RpcRuntime.SetFilterFactory(x => new FlagsHeaderFilter(x));
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.UploadString(TestServer.Url + "Rest.aspx", "{\"id\":1,\"method\":\"/sbin/GetMethodSignature\",\"params\":[\"" + Rpcs + "Fail\"]}");
                    // The filter wrote the inner handler's Flags to this header, and the flags of
                    // the Fail method print as SkipAuth.
                    Assert.Equal("SkipAuth", client.ResponseHeaders["X-Rpc-Flags"]);
                }
            }
            finally
            {
                RpcRuntime.SetFilterFactory(null);
            }
        }

        /// <summary>
        /// Truncated JSON gives 400, a bare folder 403, an unknown method 404, too many arguments
        /// 407, and an empty body 405 with id -1 because no id could be read.
        /// </summary>
        [Theory]
        [InlineData("{\"id\":3,\"method\":", 3, 400)]
        [InlineData("{\"id\":3,\"method\":\"/sbin\",\"params\":[]}", 3, 403)]
        [InlineData("{\"id\":3,\"method\":\"/sbin/NoSuchMethod\",\"params\":[]}", 3, 404)]
        [InlineData("", -1, 405)]
        [InlineData("{\"id\":3,\"method\":\"/sbin/GetMethodSignature\",\"params\":[\"a\",\"b\"]}", 3, 407)]
        public void RequestErrorsComeBackWithTheirCodes(string json, int id, int code)
        {
            // The expected message comes from Error.GetMessageForCode, so each case pins only the
            // id and the code.
            Assert.Equal("{\"id\":" + id + ",\"result\":null,\"error\":{\"code\":" + code + ",\"message\":\"" + Error.GetMessageForCode(code) + "\"}}",
                TestServer.Post(json));
        }

        [Fact]
        public void AHandlerExceptionIsError500WithItsMessage()
        {
            // An exception thrown by the method becomes error 500 carrying the exception's
            // message, here the argument passed to Fail.
            Assert.Equal("{\"id\":1,\"result\":null,\"error\":{\"code\":500,\"message\":\"no luck\"}}",
                Call(Rpcs + "Fail", "\"no luck\""));
        }

        /// <summary>
        /// Sets the header and then delegates the request; every property passes through to the
        /// inner handler, so signatures, flags and meta are unchanged.
        /// </summary>
        private sealed class FlagsHeaderFilter : IRpcHandler
        {
            private readonly IRpcHandler mInner;

            public FlagsHeaderFilter(IRpcHandler inner)
            {
                mInner = inner;
            }

            public void ProcessRequest(RpcContext context)
            {
                // The header is set before the inner handler runs, ahead of whatever the handler
                // writes.
                context.ResponseHeaders["X-Rpc-Flags"] = mInner.Flags.ToString();
                mInner.ProcessRequest(context);
            }

            public IEnumerable<IRpcType> ArgumentTypes { get { return mInner.ArgumentTypes; } }
            public IRpcType ReturnType { get { return mInner.ReturnType; } }
            public RpcFlags Flags { get { return mInner.Flags; } }
            public IEnumerable<Rallevex.Utils.IMetadata> Meta { get { return mInner.Meta; } }
        }
    }
}
