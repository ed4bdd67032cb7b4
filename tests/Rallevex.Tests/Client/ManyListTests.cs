/*
 * Tests ManyList, the client list for onetomany types, by reading it from JSON and writing it back
 * through the type parsed in the constructor. The canned ObjectMeta reply gives /Sales/Item a
 * single int property Qty with default 0. On writing, untouched items go in _data and changed ones
 * are split into _new, _modified and _deleted.
 */
extern alias client;

using System.IO;
using client::Rallevex.Json;
using client::Rallevex.JsonRpc.Client;
using Xunit;

namespace Rallevex.Tests.Client
{
    public class ManyListTests
    {
        private readonly CannedJsonRpcClient mClient = new CannedJsonRpcClient();
        private readonly IRpcType mListType;

        public ManyListTests()
        {
            mClient.Responses["/Sales/sbin/ObjectMeta/Get"] =
                "{\"id\":1,\"result\":{\"name\":\"Item\",\"props\":[{\"name\":\"Qty\",\"type\":\"int\",\"defaultvalue\":0}]}}";
            // Parse fetches the item meta through the canned ObjectMeta/Get reply, so that reply
            // has to be set first.
            mListType = mClient.Parse("onetomany(/Sales/Item)");
        }

        private ManyList Read(string json)
        {
            var reader = new ForwardReader(json);
            // FromJson expects the reader to be on the value's first token already.
            reader.Next();
            return (ManyList)mListType.FromJson(reader);
        }

        private string Write(ManyList list)
        {
            var sw = new StringWriter();
            using (var writer = new JsonWriter(sw))
            {
                mListType.ToJson(writer, list);
            }
            return sw.ToString();
        }

        private RpcObject NewItem(int qty)
        {
            var item = new RpcObject(mClient, "/Sales/Item");
            item.Set("Qty", qty);
            return item;
        }

        [Fact]
        public void ChangesTravelGroupedByState()
        {
            var list = Read("{\"_data\":[{\"Qty\":1},{\"Qty\":2},{}]}");

            list[0].Set("Qty", 5);
            list.RemoveAt(1);
            list.Add(NewItem(7));

            // Item 0 was edited, so it goes to _modified with Qty 5. Item 1 was removed, so it
            // goes to _deleted with Qty 2. The added item goes to _new, and only the untouched
            // third item stays in _data, written as {}.
            Assert.Equal("{\"_data\":[{}],\"_new\":[{\"Qty\":7}],\"_modified\":[{\"Qty\":5}],\"_deleted\":[{\"Qty\":2}]}", Write(list));
        }

        [Fact]
        public void RemovingANewItemOrReaddingADeletedOneCancelsTheChange()
        {
            var list = Read("{\"_data\":[{\"Qty\":1}]}");
            var loaded = list[0];
            var added = NewItem(3);

            list.Add(added);
            list.Remove(added);
            list.Remove(loaded);
            list.Add(loaded);

            // A new item that is removed again leaves no trace, and a loaded item that is removed
            // and added back again is no longer deleted, so the output equals the input.
            Assert.Equal("{\"_data\":[{\"Qty\":1}]}", Write(list));
        }

        [Fact]
        public void ItemOfAnotherTypeIsRefused()
        {
            // From here on the meta reply names Other, which the new RpcObject of /Sales/Other is
            // built from, while the list keeps the Item type parsed in the constructor.
            mClient.Responses["/Sales/sbin/ObjectMeta/Get"] = "{\"id\":1,\"result\":{\"name\":\"Other\",\"props\":[]}}";
            var list = Read("{}");

            Assert.Throws<System.ArgumentException>(() => list.Add(new RpcObject(mClient, "/Sales/Other")));
        }
    }
}
