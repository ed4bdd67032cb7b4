/*
 * Serializes an IDmoList as a JSON object that splits its items by change state under "_new",
 * "_deleted", "_modified" and "_data". Reading fills an existing, empty list and routes each group
 * to the matching list call: Add, AddDelete, AddLoaded plus AddUpdate, or AddLoaded. A single item
 * RpcType decodes each item. Writing emits the groups in that order and writes each object at most
 * once, so an object stays in the first group it appears in.
 */
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.Json;
using Rallevex.Utils;
using Rallevex.Utils.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
  internal sealed class DmoCollectionRpcType : IFillRpcType, ICompositeType {
    private readonly Type mType;
    private readonly IRpcType mItemType;

    public DmoCollectionRpcType(Type type, IRpcType itemType) {
      mType = type;
      mItemType = itemType;
    }

    public Type Type {
      get { return mType; }
    }

    public string TypeString {
      get { return "onetomany(" + mItemType.TypeString + ")"; }
    }

    public object FromJson(ForwardReader reader) {
      // The list is created through its parameterless constructor and then filled through the
      // two-argument overload.
      object result = Activator.CreateInstance(Type);
      FromJson(reader, result);
      return result;
    }

    public void FromJson(ForwardReader reader, object existObj) {
      var resultList = (IDmoList)existObj;
      // The list must hold no items, no deleted objects and no deleted IDs, so its state comes
      // from the JSON alone.
      PCheck.Assert(
          resultList.EIsEmpty() && resultList.GetDeletedObjects().EIsEmpty() && !resultList.GetDeletedByIDs().Any());
      JsonHelper.ReadObject(reader, new Adapter(this, existObj));
    }

    private class Adapter : JsonHelper.IReadObjectAdapter<object> {
      private readonly DmoCollectionRpcType mOwner;
      private readonly IDmoList mExistObj;

      public Adapter(DmoCollectionRpcType owner, object existObj) {
        mOwner = owner;
        mExistObj = (IDmoList)existObj;
      }

      public Action<ForwardReader, string> GetHandler(string key) {
        switch (key) {
          case "_data":
            return this.onData;
          case "_new":
            return this.onNew;
          case "_deleted":
            return onDeleted;
          case "_modified":
            return onModified;
          default:
            return null;
        }
      }

      /// <summary>
      /// Always null; the data lands in mExistObj instead of in a returned value.
      /// </summary>
      public object Result {
        get { return null; }
      }

      private void onModified(ForwardReader reader, string key) {
        readItems(
          reader,
          x => {
            // A modified item is first registered as loaded and then marked for update.
            mExistObj.AddLoaded(x);
            mExistObj.AddUpdate(x);
          });
      }

      private void onDeleted(ForwardReader reader, string key) {
        readItems(reader, mExistObj.AddDelete);
      }

      private void onNew(ForwardReader reader, string key) {
        readItems(
          reader,
          x => mExistObj.Add(x));
      }

      private void onData(ForwardReader reader, string key) {
        readItems(reader, mExistObj.AddLoaded);
      }

      private void readItems(ForwardReader reader, Action<object> onItem) {
        // Items are handed to onItem in array order.
        JsonHelper.ReadArray(reader, ReadItem).EForEach(onItem);
      }

      private object ReadItem(ForwardReader reader) {
        return mOwner.mItemType.FromJson(reader);
      }
    }

    public void ToJson(JsonWriter writer, object val) {
      var list = (IDmoList)val;

      writer.BeginObject();

      // The set compares by reference, so two equal but distinct objects are both written.
      var storedItems = new HashSet<object>(IdentityEqualityComparer<object>.Get());
      WriteListProp(writer, "_new", list.GetNewObjects(), storedItems, mItemType);
      WriteListProp(writer, "_deleted", list.GetDeletedObjects(), storedItems, mItemType);
      WriteListProp(writer, "_modified", list.GetModifedObjects(), storedItems, mItemType);
      // The list itself comes last, so only items not already written in a change group land under
      // "_data". For example, a list of A and B where B is new writes B under "_new" and A under
      // "_data".
      WriteListProp(writer, "_data", list, storedItems, mItemType);

      writer.EndObject();
    }

    private static void WriteListProp(
      JsonWriter writer,
      string name,
      IEnumerable enumerable,
      ISet<object> storedItems,
      IRpcType rpcType) {
      // The key and the array open only on the first item not yet written, so a group with nothing
      // left adds no key at all.
      bool isFirst = true;
      foreach (var item in enumerable) {
        if (storedItems.Contains(item)) {
          continue;
        }
        storedItems.Add(item);
        if (isFirst) {
          isFirst = false;
          writer.WriteName(name);
          writer.BeginArray();
        }
        rpcType.ToJson(writer, item);
      }
      if (!isFirst) {
        writer.EndArray();
      }
    }

    public IEnumerable<IRpcType> GetElementTypes() {
      return new IRpcType[] { mItemType };
    }
  }
}
