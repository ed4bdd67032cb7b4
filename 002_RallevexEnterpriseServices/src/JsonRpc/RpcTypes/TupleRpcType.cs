/*
 * Serializes a tuple type as a JSON array in which each element uses the rpc type at the same
 * position. The constructor builds one getter per element property, Item1 to ItemN, and ToJson
 * calls them in order. FromJson reads the array element by element and passes the values to the
 * tuple's constructor.
 */
using Rallevex.Json;
using Rallevex.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Rallevex.Utils.ObjectManipulators;

namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes
{
    internal sealed class TupleRpcType : IRpcType, ICompositeType
    {
        private readonly Type mType;
        private readonly IRpcType[] mTypeArgs;
        private readonly Func<object, object>[] mGetters;

        public TupleRpcType(Type type, IRpcType[] typeArgs)
        {
            mType = type;
            mTypeArgs = typeArgs;
            // Example: two type args give getters for Item1 and Item2, so the type must expose
            // properties with exactly those names.
            mGetters = Enumerable.Range(1, mTypeArgs.Length)
                .Select(x => PropertyAccessorFactory.CreateGetter(type.GetProperty("Item" + x)))
                .ToArray();
        }

        public Type Type
        {
            get { return mType; }
        }

        public string TypeString
        {
            // Example: element types short and string give "(short,str)".
            get { return "(" + string.Join(",", mTypeArgs.Select(x => x.TypeString)) + ")"; }
        }

        public object FromJson(ForwardReader reader)
        {
            return CreateTuple(JsonHelper.ReadArrayWithIdx(reader, (r, i) => mTypeArgs[i].FromJson(reader)));
        }

        private object CreateTuple(IEnumerable<object> vals)
        {
            // The values must match the constructor's parameters in count and order, or Activator
            // throws.
            return Activator.CreateInstance(Type, vals.ToArray());
        }

        public void ToJson(JsonWriter writer, object val)
        {
            writer.BeginArray();
            for (int i = 0; i < mTypeArgs.Length; i++)
            {
                // Getter i reads property Item(i+1), which pairs it with element type i.
                object ivalue = mGetters[i](val);
                mTypeArgs[i].ToJson(writer, ivalue);
            }
            writer.EndArray();
        }


        public IEnumerable<IRpcType> GetElementTypes()
        {
            return mTypeArgs;
        }
    }
}
