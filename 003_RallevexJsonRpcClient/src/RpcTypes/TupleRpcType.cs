/*
 * Parses a tuple type string into one converter per item, then builds the matching closed Tuple
 * type and its Item1..ItemN properties once. FromJson reads a JSON array into a new Tuple through
 * its constructor, and ToJson writes the array back by reading each property. Item order is the
 * same in the string, the JSON array and the tuple.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rallevex.Json;

namespace Rallevex.JsonRpc.Client.RpcTypes
{
    /// <summary>
    /// "(a,b,...)": a Tuple of up to 7 items, sent as a JSON array with one element per item.
    /// </summary>
    internal sealed class TupleRpcType : IRpcType
    {
        private static readonly Type[] mTupleTypes =
        {
            typeof(Tuple<>), typeof(Tuple<,>), typeof(Tuple<,,>), typeof(Tuple<,,,>),
            typeof(Tuple<,,,,>), typeof(Tuple<,,,,,>), typeof(Tuple<,,,,,,>)
        };

        private readonly Type mType;
        private readonly IRpcType[] mItemTypes;
        private readonly PropertyInfo[] mItems;

        private TupleRpcType(IRpcType[] itemTypes)
        {
            RCheck.True(itemTypes.Length <= mTupleTypes.Length, "tuple rpc type can have 7 items at most");
            mItemTypes = itemTypes;
            // With two items whose Types are int? and string, this picks Tuple<,> at index 1 and
            // closes it as Tuple<int?, string>.
            mType = mTupleTypes[itemTypes.Length - 1].MakeGenericType(itemTypes.Select(x => x.Type).ToArray());
            // Property names run from Item1 to ItemN, matching positions 0..N-1 in mItemTypes.
            mItems = Enumerable.Range(1, itemTypes.Length).Select(x => mType.GetProperty("Item" + x)).ToArray();
        }

        /// <summary>
        /// Returns null when the name is not a tuple type, so the caller can try another type kind.
        /// </summary>
        public static IRpcType AsTuple(JsonRpcClient client, string rpcType)
        {
            if (RpcType.IsTuple(rpcType))
            {
                // Each item string goes through client.Parse in order, so the converters line up
                // with the tuple positions.
                return new TupleRpcType(SplitItemTypes(rpcType).Select(client.Parse).ToArray());
            }
            return null;
        }

        /// <summary>
        /// Splits at the commas outside nested brackets, e.g. "({str:int},[int])" gives "{str:int}"
        /// and "[int]".
        /// </summary>
        private static IEnumerable<string> SplitItemTypes(string rpcType)
        {
            var result = new List<string>();
            var depth = 0;
            // Index 0 and the last index hold the outer brackets, so the scan covers only the
            // inner text.
            var start = 1;
            for (var i = 1; i < rpcType.Length - 1; ++i)
            {
                switch (rpcType[i])
                {
                    case '(':
                    case '{':
                    case '[':
                        ++depth;
                        break;
                    case ')':
                    case '}':
                    case ']':
                        --depth;
                        break;
                    case ',':
                        if (depth == 0)
                        {
                            result.Add(rpcType.Substring(start, i - start));
                            start = i + 1;
                        }
                        break;
                }
            }
            // The text after the last top-level comma is the final item; with no comma, e.g.
            // "(int)", the whole inner text is one item.
            result.Add(rpcType.Substring(start, rpcType.Length - 1 - start));
            return result;
        }

        public Type Type { get { return mType; } }

        public object FromJson(ForwardReader reader)
        {
            var vals = new object[mItemTypes.Length];
            // vals is indexed by array position: a reply with more elements than items throws
            // IndexOutOfRangeException, and a shorter one leaves the missing items null.
            JsonHelper.ReadArray(reader, (r, i) => vals[i] = mItemTypes[i].FromJson(r));
            // The constructor takes the items in order, so vals must match the closed type's
            // arguments.
            return Activator.CreateInstance(mType, vals);
        }

        public void ToJson(JsonWriter writer, object val)
        {
            JsonHelper.WriteArray(writer, mItemTypes.Length,
                (w, i) => mItemTypes[i].ToJson(w, mItems[i].GetValue(val, null)));
        }

        public object Pro1DefaultValue
        {
            get { throw new NotSupportedException(); }
        }
    }
}
