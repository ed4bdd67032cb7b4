/*
 * Turns rpc type strings back into CLR types, acting as the reverse of IRpcType.TypeString. Scalar
 * names map to fixed types, mostly Nullable value types. Other strings are dispatched by exact
 * keyword or first character. Tuple, list, dict and onetomany parts are parsed recursively through
 * Parse, so each nested string is cached too. Object paths and named-value paths are resolved
 * through Entry.CurrentRoot, and a string nothing recognises throws.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Rallevex.Utils;
using Rallevex.Utils.TypeDescs;
using Rallevex.EnterpriseServices.Ert;
using Rallevex.EnterpriseServices.DomainObjects2;
using System.Collections.Concurrent;
using Rallevex.EnterpriseServices.DataForm;

namespace Rallevex.EnterpriseServices.JsonRpc
{
    internal static class RpcTypeString
    {
        private const int MIN_TYPE_LEN = 2;
        private const string ONETOMANY_PREFIX = "onetomany(";
        private const string NAMEDVALUE_PREFIX = "namedvalue(";

        //线程安全
        private static readonly ConcurrentDictionary<string, Type> mCache = new ConcurrentDictionary<string, Type>();
        public static Type Parse(string typeString)
        {
            // Nested strings such as the "int" inside "[int]" also go through this cache.
            return mCache.GetOrAdd(typeString, DoParse);
        }

        static Type DoParse(string typeString)
        {
            ResetUtil.Add(mCache.Clear);
            // Simple names are tried first, so "str" or "bin" never reach the first-character
            // dispatch.
            var type = AsSimpleTypeString(typeString) ?? AsComplexTypeString(typeString);
            if (type == null)
            {
                throw new RallevexLibException("'{0}' is not valid rpc type", typeString);
            }

            return type;
        }

        static Type AsSimpleTypeString(string typeString)
        {
            switch (typeString)
            {
                case "void":
                    return typeof(void);
                case "bool":
                    // Value-type scalars map to their Nullable form, so "int" yields int? and
                    // RpcType.Parse later unwraps it back to Int32RpcType.
                    return typeof(bool?);
                case "int":
                    return typeof(int?);
                case "byte":
                    return typeof(byte?);
                case "short":
                    return typeof(short?);
                case "long":
                    return typeof(long?);
                case "single":
                    return typeof(float?);
                case "double":
                    return typeof(double?);
                case "decimal":
                    return typeof(decimal?);
                case "datetime":
                    return typeof(DateTime?);
                case "str":
                    return typeof(string);
                case "guid":
                    return typeof(Guid?);
                case "bin":
                    return typeof(byte[]);
                case "money":
                    // "money" and "decimal" both give decimal?, so a money string does not come
                    // back as a Money type.
                    return typeof(decimal?);
                case "lookup":
                    return typeof(LookupValue?);
                case "entitykey":
                    return typeof(EntityKey?);
                default:
                    return null;
            }
        }

        static Type AsComplexTypeString(string typeString)
        {
            // Exact keywords are checked before the switch on the first character. Otherwise
            // "object" would be sent to AsOneToMany by its leading 'o' and be rejected there.
            switch (typeString)
            {
                case "object": return typeof(object);
                case "table": return typeof(DFDataTable);
            }

            // An empty string has no first character, so the indexer throws here. An unknown first
            // character returns null, and DoParse then throws.
            switch(typeString[0])
            {
                case '/':
                    {
                        return AsRpcObject(typeString);
                    }
                case '(':
                    {
                        return AsTuple(typeString);
                    }
                case '[':
                    {
                        return AsArray(typeString);
                    }
                case '{':
                    {
                        return AsDict(typeString);
                    }
                case 'o':
                    {
                        return AsOneToMany(typeString);
                    }
                case 'n':
                    {
                        return AsNamedValue(typeString);
                    }
            }
            return null;
        }

        static Type AsTuple(string typeString)
        {
            // The length check turns away "()" and three-character strings such as "(x)".
            if (typeString.Length >= 4 && EndsWith(typeString, ')'))
            {
                var itemTypes = ParseTupleItemTypes(typeString).ToArray();
                var type = CreateTupleType(itemTypes);
                return type.MakeNullableType();
            }

            return null;
        }

        static IEnumerable<Type> ParseTupleItemTypes(string typeString)
        {
            var types = new List<Type>();
            int start = 0;
            while (true)
            {
                string itemType;
                // start + 1 skips the opening parenthesis on the first pass and the comma after
                // that. For "(int,[str])" the pieces are "int" and then "[str]", giving
                // Tuple<int?, List<string>> before MakeNullableType.
                start = findNextTupleItemType(typeString, start + 1, out itemType);
                if (itemType == null)
                    break;

                var t = Parse(itemType);
                types.Add(t);
            }
            return types;
        }

        private static int findNextTupleItemType(string rpcType, int start, out string itemType)
        {
            // Parsing ends once start reaches the closing parenthesis at Length - 1; itemType null
            // tells the caller to stop.
            if (start >= rpcType.Length - 1)
            {
                itemType = null;
                return -1;
            }

            var stk = new System.Collections.Generic.Stack<char>();
            // The scan stops before the final closing parenthesis. The stack tracks nesting so
            // that commas inside brackets, braces or parentheses do not split items. A closer with
            // an empty stack makes Stack.Pop throw InvalidOperationException.
            for (int i = start; i < rpcType.Length - 1; i++)
            {
                var ch = rpcType[i];
                switch (ch)
                {
                    case '(':
                        stk.Push('(');
                        break;
                    case '{':
                        stk.Push('{');
                        break;
                    case '[':
                        stk.Push('[');
                        break;

                    case ']':
                        if (stk.Pop() != '[') throw new JsonRpcException("Rpc Type '" + rpcType + "' '[]' not paired");
                        break;
                    case '}':
                        if (stk.Pop() != '{') throw new JsonRpcException("Rpc Type '" + rpcType + "' '{}' not paired");
                        break;
                    case ')':
                        if (stk.Pop() != '(') throw new JsonRpcException("Rpc Type '" + rpcType + "' '()' not paired");
                        break;
                    case ',':
                        if (stk.Count == 0)
                        {
                            // A top-level comma ends the item. Returning the comma's index lets
                            // the next call start just after it.
                            itemType = rpcType.Substring(start, i - start);
                            return i;
                        }
                        break;

                    case '*':
                    case '+':
                    case '\\':
                    case '|':
                        break;
                }
            }
            // Without another top-level comma, the rest up to the final parenthesis is the last
            // item. In "(int,[str])" that is Substring(5, 5), which is "[str]".
            itemType = rpcType.Substring(start, rpcType.Length - 1 - start);
            return rpcType.Length - 1;
        }

        private static Type CreateTupleType(Type[] itemTypes)
        {
            Type typeDef;
            // Only one to seven items map to a Tuple definition; more items reach the RCheck
            // failure.
            switch (itemTypes.Length)
            {
                case 1:
                    typeDef = typeof(Tuple<>);
                    break;
                case 2:
                    typeDef = typeof(Tuple<,>);
                    break;
                case 3:
                    typeDef = typeof(Tuple<,,>);
                    break;
                case 4:
                    typeDef = typeof(Tuple<,,,>);
                    break;
                case 5:
                    typeDef = typeof(Tuple<,,,,>);
                    break;
                case 6:
                    typeDef = typeof(Tuple<,,,,,>);
                    break;
                case 7:
                    typeDef = typeof(Tuple<,,,,,,>);
                    break;
                default:
                    typeDef = null;
                    RCheck.True(false, "tuple rpc type can have 7 items at most");
                    break;
            }
            return typeDef.MakeGenericType(itemTypes);
        }

        static Type AsNamedValue(string typeString)
        {
            // NAMEDVALUE_PREFIX is 11 characters, so the path needs at least two characters. For
            // "namedvalue(/a)", Substring(11, 2) gives "/a".
            if (typeString.Length >= (NAMEDVALUE_PREFIX.Length + 2+1) && StartsWith(typeString, NAMEDVALUE_PREFIX) && EndsWith(typeString, ')'))
            {
                var path = typeString.Substring(NAMEDVALUE_PREFIX.Length, typeString.Length - NAMEDVALUE_PREFIX.Length - 1);
                // The node's Data at that path is cast to Type and becomes the argument of
                // NamedValue<>.
                var @namespace = (Type)Entry.CurrentRoot.GetPath(path).Data;
                return typeof(NamedValue<>).MakeGenericType(@namespace).MakeNullableType();
            }

            return null;
        }

        static Type AsOneToMany(string typeString)
        {
            // ONETOMANY_PREFIX is 10 characters, so the path needs at least two characters. The
            // path is parsed again through Parse, usually landing in AsRpcObject.
            if (typeString.Length >= (ONETOMANY_PREFIX.Length + 2+1) && StartsWith(typeString, ONETOMANY_PREFIX) && EndsWith(typeString, ')'))
            {
                var dmoClassEntry = typeString.Substring(ONETOMANY_PREFIX.Length, typeString.Length - ONETOMANY_PREFIX.Length - 1);
                var elementType = Parse(dmoClassEntry);
                return typeof(DmoCollection<>).MakeGenericType(elementType);
            }

            return null;
        }

        static Type AsDict(string typeString)
        {
            // len is 8, so the value part after "{str:" needs at least two characters. For
            // "{str:int}", Substring(5, 3) gives "int" and the result is Dictionary<string, int?>.
            // Any key other than str returns null.
            int len = "{:}".Length + "str".Length + 2;
            if (typeString.Length >= len && typeString.StartsWith("{str:", StringComparison.Ordinal) && EndsWith(typeString, '}'))
            {
                var typeStr = typeString.Substring(5, typeString.Length - "{str:}".Length);
                return typeof(Dictionary<,>).MakeGenericType(typeof(string), Parse(typeStr));
            }

            return null;
        }

        static Type AsRpcObject(string typeString)
        {
            if (typeString.Length >= 2)
            {
                // A path of length two or more is always resolved. "bo" nodes give their DmoInfo
                // class's .NET type, "rpcobj" nodes store the Type directly, and any other node
                // type throws.
                var dobj = Entry.CurrentRoot.GetPath(typeString);
                switch (dobj.Type)
                {
                    case "bo":
                        return ((DmoInfo)dobj.Data).DmoClass.NeedDotNetType();
                    case "rpcobj":
                        return (Type)dobj.Data;
                }

                throw new RallevexLibException("{0} is not RpcObject or BOObject", typeString);
            }
            
            return null;
        }

        static Type AsArray(string typeString)
        {
            if (typeString.Length >= 4 && EndsWith(typeString, ']'))
            {
                // List strings always produce List<T>, never an array. "[int]" gives List<int?>.
                var type = Parse(typeString.Substring(1, typeString.Length - 2));
                return typeof(List<>).MakeGenericType(type);
            }

            return null;
        }

        static bool StartsWith(string s, string prefix)
        {
            return s.StartsWith(prefix, StringComparison.Ordinal);
        }

        static bool EndsWith(string s, char ch)
        {
            // Only the last character is compared; callers check the length before calling this.
            return s[s.Length - 1] == ch;
        }

        public static Type ParseSimpleTypeString(string typeString)
        {
            // Bypasses the cache and accepts only the simple names, "void" included. It throws
            // FormatException instead of the library exception that DoParse uses.
            var type = AsSimpleTypeString(typeString);
            if (type == null)
                throw new FormatException(string.Format("'{0}' is not a simple rpctype", typeString));
            return type;
        }
    }
}
