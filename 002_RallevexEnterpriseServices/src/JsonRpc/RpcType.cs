/*
 * Maps CLR types to IRpcType serializers and checks rpc type strings. Parse is the entry point: it
 * caches one NullValueRpcTypeWrap per Type around DoParse's result. DoParse handles scalars by
 * TypeCode, and otherwise tries a fixed chain of As* matchers where the first non-null result
 * wins. Collection, tuple and dictionary matchers call Parse again for their element types, so
 * nested types share the same cache and wrapping. The string helpers at the end classify an rpc
 * type string as scalar or composite without building any type.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using FendaVan.WebPluginFramework;
using Rallevex.EnterpriseServices.DataForm;
using Rallevex.EnterpriseServices.Ert;
using Rallevex.EnterpriseServices.JsonRpc.RpcTypes;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.Json;
using Rallevex.Utils;
using Rallevex.Utils.TypeDescs;
using System.Collections.Concurrent;
using System.IO;

namespace Rallevex.EnterpriseServices.JsonRpc
{
    public static class RpcType
    {
        /// <summary>
        /// void rpc type
        /// </summary>
        public static IRpcType VoidRpcType
        {
            get
            {
                // Goes through Parse, so the void type is cached and wrapped like every other type
                // instead of being built fresh on each access.
                return Parse(typeof(void));
            }
        }

        //线程安全
        static readonly ConcurrentDictionary<Type, IRpcType> mCache =
            new ConcurrentDictionary<Type, IRpcType>(concurrencyLevel: 1, capacity: 32);

        public static IRpcType Parse(Type type)
        {
            // Every result, including each element type built by recursive Parse calls, is wrapped
            // in NullValueRpcTypeWrap. int and int? are separate keys, but both reach the same
            // kind of inner type because DoParse unwraps Nullable.
            return mCache.GetOrAdd(type, x => 
                new NullValueRpcTypeWrap(DoParse(x)));
        }

        internal static string ToJson(this IRpcType rpcType, object obj)
        {
            // The text is read only after the inner writer's using block has disposed it.
            using (var sb = new StringWriter())
            {
                using (var writer = new JsonWriter(sb))
                {
                    rpcType.ToJson(writer, obj);
                }
                return sb.ToString();
            }
        }

        internal static object FromJson(this IRpcType rpcType, string json)
        {
            var reader = new ForwardReader(json);
            // Next is called once before handing over, so per-type FromJson implementations always
            // get a reader that has already been advanced.
            reader.Next();
            return rpcType.FromJson(reader);
        }

        static IRpcType DoParse(Type type)
        {
            // The cache's Clear method is handed to ResetUtil on every cache miss, not once.
            ResetUtil.Add(mCache.Clear);
            IRpcType comp = null;
            // Unwrapping first lets a Nullable such as int? take the same branch as int.
            type = ReflectionUtil.UnWrapNullable(type);
            
            // Type.GetTypeCode returns an enum's underlying code, so an int-based enum becomes
            // Int32RpcType. Codes without a case, such as UInt32, leave comp null; for
            // typeof(uint) that ends in "System.UInt32 is not supported".
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Int32:
                    return new Int32RpcType();
                case TypeCode.String:
                    return new StringRpcType();
                case TypeCode.Boolean:
                    return new BooleanRpcType();
                case TypeCode.Byte:
                    return new ByteRpcType();
                case TypeCode.Decimal:
                    return new DecimalRpcType();
                case TypeCode.Double:
                    return new DoubleRpcType();
                case TypeCode.Single:
                    return new SingleRpcType();
                case TypeCode.Int64:
                    return new LongRpcType();
                case TypeCode.Int16:
                    return new ShortRpcType();
                case TypeCode.DateTime:
                    return new DateTimeRpcType();
                case TypeCode.Object:
                    // Order matters. byte[] is tested before AsList, otherwise it would become
                    // ArrayRpcType<byte>. Exact meta types come before the attribute-based BO and
                    // RpcObject checks, and AsObject is last because it matches only
                    // typeof(object) itself.
                    comp =
                        AsByteArray(type) ??
                        AsGuid(type) ??
                        AsEntityKey(type) ??
                        AsLookupValue(type) ??
                        AsMoney(type) ??
                        AsNamedValue(type) ??
                        AsList(type) ??
                        AsDict(type) ??
                        AsRpcObjectMeta(type) ??
                        AsRpcPropertyMeta(type) ??
                        AsBoClass(type) ??
                        AsRpcObject(type) ??
                        AsDmoCollection(type) ??
                        AsDFDataTable(type) ??
                        AsTupleType(type) ??
                        AsObject(type);
                    break;
            }

            // AsVoid runs after the switch so it can pick up whatever the switch and the chain
            // left unresolved. Anything still null is rejected.
            comp = comp ?? AsVoid(type);
            if( comp!= null )
                return comp;
            else
                throw new JsonRpcException( string.Format("{0} is not supported", type) );
        }

        private static IRpcType AsRpcPropertyMeta(Type type)
        {
            return AsSpecificType<RpcPropertyMeta, RpcPropertyMetaRpcType>(type);
        }

        private static IRpcType AsRpcObjectMeta(Type type)
        {
            return AsSpecificType<RpcObjectMeta, RpcObjectMetaRpcType>(type);
        }

        private static IRpcType AsObject(Type type)
        {
            return AsSpecificType<object, ObjectRpcType>(type);
        }

        private static IRpcType AsVoid(Type type)
        {
            return type == typeof(void) ? new VoidRpcType() : null;
        }

        private static IRpcType AsTupleType(Type type)
        {
            if (IsTupleType(type))
            {
                // Each generic argument is parsed through the cache. The set in IsTupleType only
                // admits arities 1 to 7.
                var itemTypes = type.GetGenericArguments().Select(Parse).ToArray();
                PCheck.Assert(itemTypes.Length != 8, "In rpc, tuple can not have 8 elements");
                return new TupleRpcType(type, itemTypes);
            }

            return null;
        }

        private static IRpcType AsDFDataTable(Type type)
        {
            return AsSpecificType<DFDataTable, DFDataTableRpcType>(type);
        }

        private static IRpcType AsDmoCollection(Type type)
        {
            // Base classes are searched, so a subclass of DmoCollection<X> is accepted. Its
            // element type is read from the generic base, while DmoCollectionRpcType still
            // receives the original subclass type.
            var genericType = GetDmoCollectionGenericClass(type);
            if (genericType != null)
            {
                var elementType = GetGenericTypeArgs(genericType, typeof(DmoCollection<>)).Single();
                return new DmoCollectionRpcType(type, Parse(elementType));
            }

            return null;
        }

        private static Type GetDmoCollectionGenericClass(Type type)
        {
            // The walk stops at object, or as soon as t is not a class. A struct or interface
            // therefore returns null without looking at any base type.
            for (var t = type; t.IsClass && t != typeof(object); t = t.BaseType)
            {
                if (IsDmoCollectionGenericType(t))
                {
                    return t;
                }
            }

            return null;
        }
        private static bool IsDmoCollectionGenericType(Type type)
        {
            return IsGenericType(type, typeof(DmoCollection<>));
        }

        private static IRpcType AsRpcObject(Type type)
        {
            if (RpcObjectAttribute.IsRpcObject(type))
            {
                return new RpcObjectRpcType(type);
            }
            return null;
        }

        private static IRpcType AsBoClass(Type type)
        {
            if (BOClassAttribute.IsBo(type))
            {
                return new RpcObjectRpcType(type);
            }
            return null;
        }

        private static IRpcType AsDict(Type type)
        {
            if (IsDictType(type))
            {
                // IsDictType only accepts IDictionary<,> or Dictionary<,> themselves. For
                // Dictionary<K,V> the arguments come from its IDictionary<K,V> interface.
                var argTypes = GetGenericTypeArgs(type, typeof(IDictionary<,>));
                PCheck.Assert(2 == argTypes.Length);
                // Only string keys are allowed; Dictionary<int, string>, for example, throws here.
                // The value type alone closes DictRpcType<V>.
                if (argTypes[0] != typeof(string))
                {
                    throw new JsonRpcException("In JsonRpc, IDictionary's key must be string, got " + type.FullName);
                }
                var itemRpcType = Parse(argTypes[1]);
                var typeDispatchType = typeof(DictRpcType<>).MakeGenericType(argTypes[1]);
                return (IRpcType) CreateNonPublicInstance(typeDispatchType, type, itemRpcType);
            }
            return null;
        }

        private static IRpcType AsList(Type type)
        {
            if (IsListType(type))
            {
                IRpcType itemRpcType;
                Type dispatchType, itemType;
                // Any array becomes ArrayRpcType<element>. Otherwise only IList<T> or List<T>
                // reach this point, and they become ListRpcType<T>.
                if (type.IsArray)
                {
                    itemType = type.GetElementType();
                    itemRpcType = Parse(itemType);
                    dispatchType = typeof(ArrayRpcType<>).MakeGenericType(itemType);
                }
                else
                {
                    itemType = GetGenericTypeArgs(type, typeof(IList<>)).Single();
                    itemRpcType = Parse(itemType);
                    dispatchType = typeof(ListRpcType<>).MakeGenericType(itemType);
                }

                return (IRpcType)CreateNonPublicInstance(dispatchType, type, itemRpcType);
            }

            return null;
        }

        static object CreateNonPublicInstance(Type type, params object[] args)
        {
            // NonPublic lets this reach internal or private constructors. The constructor is
            // chosen by the runtime types of args, here the CLR type and the element rpc type.
            return Activator.CreateInstance(type, BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
        }

        static IRpcType AsNamedValue(Type type)
        {
            if (NamedValue.IsNamedValueType(type))
            {
                // The closed NamedValueRpcType<> needs a parameterless constructor that Activator
                // can reach.
                var valType = NamedValue.GetIDType(type);
                var typeReal = typeof(NamedValueRpcType<>).MakeGenericType(valType);
                return (IRpcType)Activator.CreateInstance(typeReal);
            }

            return null;
        }

        static IRpcType AsMoney(Type type)
        {
            if (Money.IsMoneyType(type))
            {
                var idType = Money.GetIDType(type);
                var realType = typeof(MoneyRpcType<>).MakeGenericType(idType);
                return (IRpcType)Activator.CreateInstance(realType);
            }

            return null;
        }

        static IRpcType AsLookupValue(Type type)
        {
            return AsSpecificType<LookupValue, LookupValueRpcType>(type);
        }

        static IRpcType AsEntityKey(Type type)
        {
            return AsSpecificType<EntityKey, EntityKeyRpcType>(type);
        }

        static IRpcType AsGuid(Type type)
        {
            return AsSpecificType<Guid, GuidRpcType>(type);
        }

        static IRpcType AsByteArray(Type type)
        {
            return AsSpecificType<byte[], ByteArrayRpcType>(type);
        }

        static IRpcType AsSpecificType<T, TRpcType>(Type type) where TRpcType : IRpcType, new()
        {
            // The test is exact type equality, so a subclass of T does not match. TRpcType is
            // created through its parameterless constructor.
            return type == typeof(T) ? new TRpcType() : null;
        }

        public static bool IsCompositeType(string rpcType)
        {
            // Scalar names, including money, lookup and entitykey, count as non-composite. Object
            // paths, table, onetomany, list, dict and object count as composite. Any other string
            // throws, including void and tuple strings such as "(int,str)".
            switch (rpcType)
            {
                case "int":
                case "bool":
                case "byte":
                case "short":
                case "long":
                case "single":
                case "double":
                case "decimal":
                case "datetime":
                case "str":
                case "guid":
                case "bin":
                case "money":
                case "lookup":
                case "entitykey":
                    return false;
            }

            if (IsNamedValue(rpcType))
                return false;

            if (IsRpcObject(rpcType) || IsTable(rpcType) || IsManyList(rpcType) || IsList(rpcType) || IsDict(rpcType) || IsObject(rpcType))
                return true;

            throw new RallevexLibException("bad rpc type string: " + rpcType);
        }

        internal static bool IsObject(string rpcType)
        {
            return rpcType == "object";
        }

        static bool IsNamedValue(string rpcType)
        {
            // The path must start with a slash and contain only slashes and word characters.
            // "namedvalue(/a/b)" matches, "namedvalue(a)" does not.
            return Regex.IsMatch(rpcType, @"^namedvalue\(/[/\w]+\)$", RegexOptions.Singleline);
        }

        static bool IsTable(string rpcType)
        {
            return rpcType == "table";
        }

        internal static bool IsDict(string rpcType)
        {
            // Only the outer braces are checked; the content between them is not validated.
            return StartsWith(rpcType, "{") && EndsWith(rpcType, "}");
        }

        internal static bool IsList(string rpcType)
        {
            return StartsWith(rpcType, "[") && EndsWith(rpcType, "]");
        }

        public static bool IsManyList(string rpcType)
        {
            return Regex.IsMatch(rpcType, @"^onetomany\(/[/\w]+\)$", RegexOptions.Singleline);
        }

        internal static bool IsRpcObject(string rpcType)
        {
            // Any string that begins with a slash counts as an object path.
            return StartsWith(rpcType, "/");
        }

        /// <summary>
        /// Tuple`8 is left out, so an 8-argument tuple fails IsTupleType and falls through to the
        /// later matchers.
        /// </summary>
        private static readonly HashSet<Type> mTupleTypes = new HashSet<Type> { typeof(Tuple<>), typeof(Tuple<,>), typeof(Tuple<,,>), 
           typeof(Tuple<,,,>), typeof(Tuple<,,,,>), typeof(Tuple<,,,,,>), typeof(Tuple<,,,,,,>) };
        private static bool IsTupleType(Type type)
        {
            return type.IsGenericType && mTupleTypes.Contains(type.GetGenericTypeDefinition());
        }

        static bool IsDictType(Type type)
        {
            return IsAllowedType(type, typeof(IDictionary<,>), typeof(Dictionary<,>));
        }

        static bool IsListType(Type type)
        {
            return type.IsArray || IsAllowedType(type, typeof(IList<>), typeof(List<>));
        }

        static bool IsAllowedType(Type type, Type type1, Type type2)
        {
            // Non-generic types never match. For generic ones, only the open definition is
            // compared against the two allowed definitions.
            if (type.IsGenericType)
            {
                var genericTypeDef = type.GetGenericTypeDefinition();
                return genericTypeDef == type1 || genericTypeDef == type2;
            }

            return false;
        }

        static Type[] GetGenericTypeArgs(Type type, Type genericType)
        {
            // The type itself is used when it is the closed generic. Otherwise the first
            // implemented interface that is used, and First throws InvalidOperationException when
            // there is none. For example, List<int> asked for IList<> gives IList<int> and returns
            // [int].
            var t = IsGenericType(type, genericType) ? type : type.GetInterfaces().First(x => IsGenericType(x, genericType));
            return t.GetGenericArguments();
        }

        private static bool IsGenericType(Type t, Type genericType)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == genericType;
        }

        static bool StartsWith(string s, string prefix)
        {
            return s.StartsWith(prefix, StringComparison.Ordinal);
        }

        static bool EndsWith(string s, string sufix)
        {
            return s.EndsWith(sufix, StringComparison.Ordinal);
        }
    }
}
