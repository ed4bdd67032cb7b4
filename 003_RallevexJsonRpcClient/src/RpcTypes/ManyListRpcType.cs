/*
 * Converts a ManyList, a change-tracked list of RpcObject items, to and from a JSON object.
 * Writing asks the list for its GetChanges buckets and emits them as "_data", "_new", "_modified"
 * and "_deleted" arrays, with each item serialized by the item IRpcType given to the constructor.
 * Reading goes through the nested Adapter, which handles only "_data" and appends each decoded
 * item to a fresh ManyList. FromJson then calls AcceptChanges on that list before returning it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rallevex.Json;
using Rallevex.JsonRpc.Client.Data;

namespace Rallevex.JsonRpc.Client.RpcTypes {
    internal sealed class ManyListRpcType : IRpcType {
        /// <summary>
        /// Item type name handed to every ManyList the Adapter creates while reading.
        /// </summary>
        private readonly string mItemType;
        private readonly IRpcType mItemRpcType;

        public ManyListRpcType(string itemType, IRpcType itemRpcType) {
            mItemType = itemType;
            mItemRpcType = itemRpcType;
        }

        #region IRpcType 成员

        public object FromJson(ForwardReader reader) {
            var adapter = new Adapter(this);
            JsonHelper.ReadObject(reader, adapter);

            var val = adapter.Result;
            // Runs only after the whole object has been read, so every item On_Data added is
            // already in the list when changes are accepted.
            val.AcceptChanges();

            return val;
        }

        public void ToJson(JsonWriter writer, object val) {
            var list = (ManyList)val;

            writer.BeginObject();
            // Buckets are written in a fixed order: unchanged, new, modified, deleted. WriteItems
            // leaves out any empty bucket entirely, so a list with no items at all writes {}.
            var changed = list.GetChanges();
            WriteUnChangeItems(writer, changed.Unchanged);
            WriteNewItems(writer, changed.News);
            WriteChangedItems(writer, changed.Changed);
            WriteDeletedItems(writer, changed.Deleted);

            writer.EndObject();
        }

        private void WriteChangedItems(JsonWriter writer, IEnumerable<RpcObject> changed) {
            WriteItems(writer, "_modified", changed);
        }

        private void WriteDeletedItems(JsonWriter writer, IEnumerable<RpcObject> deleted) {
            WriteItems(writer, "_deleted", deleted);
        }

        private void WriteUnChangeItems(JsonWriter writer, IEnumerable<RpcObject> unchanged) {
            WriteItems(writer, "_data", unchanged.ToList());
        }

        private void WriteNewItems(JsonWriter writer, IEnumerable<RpcObject> news) {
            WriteItems(writer, "_new", news);
        }

        /// <summary>
        /// Materializes the sequence so it is enumerated once. With no items the property name is
        /// not written either, so a reader sees the key absent rather than an empty array.
        /// </summary>
        private void WriteItems(JsonWriter writer, string propName, IEnumerable<RpcObject> news) {
            var newList = news.ToList();
            if (newList.IsEmpty())
                return;

            writer.WriteName(propName);
            JsonHelper.WriteArray(writer, newList, WriteItem);
        }

        private void WriteItem(JsonWriter writer, RpcObject item) {
            mItemRpcType.ToJson(writer, item);
        }

        #endregion

        public System.Type Type {
            get { return typeof(ManyList); }
        }

        public object Pro1DefaultValue {
            get { throw new NotSupportedException(); }
        }

        sealed class Adapter : JsonHelper.IReadObjectAdapter {
            private readonly ManyListRpcType mParent;
            public readonly ManyList Result;

            public Adapter(ManyListRpcType parent) {
                this.mParent = parent;
                // The list is created before any key is read, so an object with no "_data" key
                // still reads as an empty ManyList.
                this.Result = new ManyList(parent.mItemType);
            }
            #region IReadObjectAdapter 成员

            /// <summary>
            /// Only "_data" gets a handler. "_new", "_modified" and "_deleted", which ToJson can
            /// write, get null here.
            /// </summary>
            public Action<ForwardReader> GetHandler(string key) {
                switch (key) {
                    case "_data":
                        return On_Data;
                    default:
                        return null;
                }
            }

            /// <summary>
            /// Decodes the whole array with the item converter first, then adds the items to Result
            /// in array order.
            /// </summary>
            private void On_Data(ForwardReader reader) {
                var items = JsonHelper.ReadArray(
                                reader,
                                r=>(RpcObject)mParent.mItemRpcType.FromJson(r));
                items.ForEach(x=>Result.Add(x));
            }
            #endregion
        }
    }
}
