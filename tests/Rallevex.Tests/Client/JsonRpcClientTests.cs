/*
 * Runs JsonRpcClient over CannedJsonRpcClient, which answers each method with a canned text and
 * records every request it sends. The constructor registers the signature reply that Call fetches
 * before a method's first use. The tests check the order and ids of sent requests, how an error
 * reply becomes a JsonRpcException, and how NamedValue takes its names from a server definition.
 */
extern alias client;

using client::Rallevex.JsonRpc.Client;
using client::Rallevex.JsonRpc.Client.Data;
using Xunit;

namespace Rallevex.Tests.Client
{
    public class JsonRpcClientTests
    {
        private readonly CannedJsonRpcClient mClient = new CannedJsonRpcClient();

        public JsonRpcClientTests()
        {
            // The signature declares a long return and arguments int and [str], which is why 42
            // comes back as 42L and the list is written as a JSON array.
            mClient.Responses["/Sales/sbin/GetMethodSignature"] =
                "{\"id\":2,\"result\":{\"ReturnType\":\"long\",\"Arguments\":[\"int\",\"[str]\"]}}";
        }

        [Fact]
        public void CallAsksTheSignatureOnceThenSendsTypedParams()
        {
            mClient.Responses["/Sales/Order/Count"] = "{\"id\":1,\"result\":42}";

            object first = mClient.Call("/Sales/Order/Count", new object[] { 7, new System.Collections.Generic.List<string> { "a" } });
            mClient.Call("/Sales/Order/Count", new object[] { null, null });

            Assert.Equal(42L, first);
            // The call's own request keeps id 1, while the signature request sent first is id 2.
            // The second call reuses the cached signature, so nothing new is asked and it goes out
            // as id 3, with its nulls written as JSON nulls.
            Assert.Equal(new[]
            {
                "{\"id\":2,\"method\":\"/Sales/sbin/GetMethodSignature\",\"params\":[\"/Sales/Order/Count\"]}",
                "{\"id\":1,\"method\":\"/Sales/Order/Count\",\"params\":[7,[\"a\"]]}",
                "{\"id\":3,\"method\":\"/Sales/Order/Count\",\"params\":[null,null]}"
            }, mClient.Sent);
        }

        [Fact]
        public void ServerErrorIsThrownWithItsCode()
        {
            // A reply that has an error object is thrown, even though result is null.
            mClient.Responses["/Sales/Order/Count"] =
                "{\"id\":1,\"result\":null,\"error\":{\"code\":401,\"message\":\"login first\",\"detail\":\"\"}}";

            var ex = Assert.Throws<JsonRpcException>(() => mClient.Call("/Sales/Order/Count", new object[] { 1, null }));

            Assert.Equal(401, ex.Code);
            Assert.Equal("login first", ex.Message);
        }

        [Fact]
        public void NamedValueTakesItsNameFromTheServerDefinition()
        {
            // "Open" has no Value; the NamedValuePair meta below gives Value a default of 0, which
            // is how 0 maps to "Open".
            mClient.Responses["/Sales/sbin/NamedValue/GetDefinition"] = "{\"id\":1,\"result\":[{\"Name\":\"Open\"},{\"Name\":\"Closed\",\"Value\":2}]}";
            mClient.Responses["/Sales/sbin/GetMethodSignature"] =
                "{\"id\":2,\"result\":{\"ReturnType\":\"[/Sales/sbin/NamedValuePair]\",\"Arguments\":[\"str\"]}}";
            mClient.Responses["/Sales/sbin/ObjectMeta/Get"] = "{\"id\":3,\"result\":{\"name\":\"NamedValuePair\",\"props\":["
                + "{\"name\":\"Value\",\"type\":\"int\",\"defaultvalue\":0},{\"name\":\"Name\",\"type\":\"str\"},{\"name\":\"Masks\",\"type\":\"[str]\"}]}}";

            Assert.Equal("Open", NamedValue.Create(mClient, "/Sales/OrderState", 0).Name);
            Assert.Equal("Closed", NamedValue.Create(mClient, "/Sales/OrderState", 2).Name);
            // A value missing from the definition falls back to its number as text.
            Assert.Equal("5", NamedValue.Create(mClient, "/Sales/OrderState", 5).Name);
        }
    }
}
