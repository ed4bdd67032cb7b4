/*
 * Shared base for array-like rpc types. It stores the CLR collection type and the element rpc
 * type, and writes the type string as "[item]". Elements are read one at a time through the
 * element type's FromJson and cast to T, and writing goes through JsonHelper. ArrayRpcType turns
 * what it reads into a T array.
 */
using System;
using Rallevex.Json;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.Ert;
using FendaVan.WebPluginFramework;
using System.Linq;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes
{
    abstract class ListRpcTypeBase<T> : IRpcType, ICompositeType
    {
        private readonly Type mType;
        private readonly IRpcType mItemType;

        protected ListRpcTypeBase(Type type, IRpcType itemType)
        {
            mType = type;
            mItemType = itemType;
        }

        public Type Type
        {
            get { return mType; }
        }

        public string TypeString
        {
            get { return "[" + mItemType.TypeString + "]"; }
        }

        protected IEnumerable<T> ReadItems(ForwardReader reader)
        {
            // Each element is read as object by the element rpc type, then cast to T. A value that
            // is not a T makes Cast throw InvalidCastException while enumerating.
            return JsonHelper.ReadArray<object>(reader, mItemType.FromJson).Cast<T>();
        }

        public void ToJson(JsonWriter writer, object val)
        {
            //如果值等于DefaultValue.Empty, 说明值还没有解析, 直接输出空数组
            if (ReferenceEquals(val, DefaultValue.Empty))
            {
                writer.EmptyArray();
            }
            else
            {
                // val must implement IList<T>; arrays and List<T> both do.
                JsonHelper.WriteArray(writer, (IList<T>)val, mItemType);
            }
        }

        public IEnumerable<IRpcType> GetElementTypes()
        {
            // Exactly one element type is returned. Rpcs.Process recurses through it to collect
            // nested metadata.
            return new IRpcType[] { mItemType };
        }

        public abstract object FromJson(ForwardReader reader);
    }


    sealed class ArrayRpcType<T> : ListRpcTypeBase<T>
    {
        public ArrayRpcType(Type type, IRpcType itemType)
            : base(type, itemType)
        {

        }

        public override object FromJson(ForwardReader reader)
        {
            return ReadItems(reader).ToArray();
        }
    }
}
