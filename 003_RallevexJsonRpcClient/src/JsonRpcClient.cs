/*
 * Turns method calls into JSON-RPC request text and parses the replies, leaving transport to the
 * DoRequest override. Call builds a request with a rising id, writes it through a converter from
 * Parse, and decodes the response with a converter chosen by the method's return type. Converters,
 * method signatures, object metas and named-value names are kept in concurrent dictionaries and
 * filled on first use. Filling a signature or a name table may itself issue a Call. The
 * MethodSignature layout is seeded in the constructor and the two meta methods get fixed
 * signatures, so asking the server for a signature needs no signature first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Rallevex.Json;
using Rallevex.JsonRpc.Client.Data;
using Rallevex.JsonRpc.Client.RpcTypes;

namespace Rallevex.JsonRpc.Client
{
    /// <summary>
    /// Calls methods of a JSON-RPC server. Argument and result converters come from the method's
    /// signature, object layouts from the server's object metas; both are asked for once and kept.
    /// </summary>
    public abstract class JsonRpcClient
    {
        /// <summary>
        /// The result type of GetMethodSignature: the server's MethodSignature object, whose layout
        /// the client knows without asking.
        /// </summary>
        private const string METHOD_SIGNATURE_RPCTYPE = "/sbin/MethodSignature";
        /// <summary>
        /// This path and the id type go to ErtPath.NormalizePath to form the method that
        /// LoadNamedValueNames calls.
        /// </summary>
        private const string NAMEDVALUE_DEFINITION_METHOD = "/sbin/NamedValue/GetDefinition";

        private readonly Protocol mProtocol;
        /// <summary>
        /// Only Interlocked.Increment changes this, so concurrent calls get distinct ids. The first
        /// call gets 1.
        /// </summary>
        private int mLastID;
        /// <summary>
        /// Keyed by the exact type string. When several threads ask for the same key at once,
        /// GetOrAdd may run the factory more than once, but every caller gets the one stored
        /// result.
        /// </summary>
        private readonly ConcurrentDictionary<string, IRpcType> mRpcTypes = new ConcurrentDictionary<string, IRpcType>();
        private readonly ConcurrentDictionary<string, MethodSignature> mSignatures = new ConcurrentDictionary<string, MethodSignature>();
        private readonly ConcurrentDictionary<string, RpcObjectMeta> mMetas = new ConcurrentDictionary<string, RpcObjectMeta>();
        private readonly ConcurrentDictionary<string, Dictionary<short, string>> mNamedValueNames = new ConcurrentDictionary<string, Dictionary<short, string>>();

        protected JsonRpcClient(Protocol protocol)
        {
            mProtocol = protocol;
            // Seeded here so GetRpcObjectMeta returns this layout for the signature reply without
            // resolving it, which avoids a meta request during signature loading.
            mMetas[METHOD_SIGNATURE_RPCTYPE] = new RpcObjectMeta("MethodSignature", new List<RpcPropertyMeta>
            {
                new RpcPropertyMeta("ReturnType", "str", null),
                new RpcPropertyMeta("Arguments", "[str]", null)
            });
        }

        public Protocol Protocol
        {
            get { return mProtocol; }
        }

        /// <summary>
        /// Sends the request text of a call to method and returns the response text.
        /// </summary>
        protected abstract string DoRequest(string method, string json);

        /// <summary>
        /// An error in the response is thrown as JsonRpcException with the server's code.
        /// </summary>
        public object Call(string method, object[] args)
        {
            var request = new Request(Interlocked.Increment(ref mLastID), method, args);
            // The request type string carries the method, so its converter is parsed once per
            // method and then reused like any other cached converter.
            var requestJson = ToJson(Parse(RpcType.ToRequestRpcType(method)), request);
            // The first call to a method may go through GetSignature into a nested Call that
            // fetches the signature. The response converter is then cached per return type.
            var responseRpcType = Parse(RpcType.ToResponseRpcType(GetSignature(method).ReturnType));
            // DoRequest runs only after both converters exist, so a bad type string throws before
            // anything is sent.
            var response = (Response)FromJson(responseRpcType, DoRequest(method, requestJson));
            // The error is checked before the result, so a failed call never returns a value.
            if (response.Error != null)
            {
                throw new JsonRpcException(response.Error.Code, response.Error.Message, response.Error.Detail);
            }
            return response.Result;
        }

        /// <summary>
        /// The converter for an rpc type string such as "int", "[str]", "{str:int}", "(int,str)" or
        /// "/a/b". Every converter but the Protocol.One scalars, which check null themselves, maps a
        /// JSON null to null.
        /// </summary>
        public IRpcType Parse(string rpcType)
        {
            return mRpcTypes.GetOrAdd(rpcType, DoParse);
        }

        private IRpcType DoParse(string rpcType)
        {
            // Simple names are tried first, so the composite parsers never see a scalar name. A
            // string neither of them recognizes throws.
            var result = AsSimpleRpcType(rpcType) ?? AsCompositeRpcType(rpcType);
            if (result == null)
            {
                throw new JsonRpcException("bad rpc type: " + rpcType);
            }
            // A NullableRpcType result is returned as it is. Any other result is wrapped, so
            // "[int]" yields a list converter inside NullValueRpcTypeWrap.
            return result is NullableRpcType ? result : new NullValueRpcTypeWrap(result);
        }

        private IRpcType AsSimpleRpcType(string rpcType)
        {
            switch (rpcType)
            {
                // These names map to the same converter under every protocol.
                case "void": return new VoidRpcType();
                case "str": return new StringRpcType();
                case "byte": return new ByteRpcType();
                case "short": return new Int16RpcType();
                case "single": return new SingleRpcType();
                case "decimal":
                case "money": return new DecimalRpcType();
                case "guid": return new GuidRpcType();
                case "bin": return new BinRpcType();
                case "lookup": return new LookupValueRpcType();
                // The server's EntityKey travels as its Int64 value in a JSON number.
                case "entitykey": return new NInt64RpcType();
                case "object": return new ObjectRpcType(this);
                case "table": return new TableRpcType(this);
            }
            // Under Protocol.One the numeric, bool and datetime names, with or without a trailing
            // ?, are decided by AsPro1RpcType alone. Under other protocols "int?" is not matched
            // here and goes on to the composite parsers.
            if (mProtocol == Protocol.One)
            {
                return AsPro1RpcType(rpcType);
            }
            switch (rpcType)
            {
                case "int": return new NInt32RpcType();
                case "long": return new NInt64RpcType();
                case "double": return new NDoubleRpcType();
                case "bool": return new NBoolRpcType();
                case "datetime": return new NDateTimeRpcType();
            }
            return null;
        }

        private static IRpcType AsPro1RpcType(string rpcType)
        {
            switch (rpcType)
            {
                case "int": return new Int32RpcTypePro1(false);
                case "int?": return new Int32RpcTypePro1(true);
                case "long": return new Int64RpcTypePro1(false);
                case "long?": return new Int64RpcTypePro1(true);
                case "double": return new DoubleRpcTypePro1(false);
                case "double?": return new DoubleRpcTypePro1(true);
                case "bool": return new BoolRpcTypePro1(false);
                case "bool?": return new BoolRpcTypePro1(true);
                case "datetime": return new DateTimeRpcTypePro1(false);
                case "datetime?": return new DateTimeRpcTypePro1(true);
            }
            return null;
        }

        private IRpcType AsCompositeRpcType(string rpcType)
        {
            // The request, response, meta and named-value forms are tested before the list, dict
            // and tuple syntax. An object path is the last resort, and null means no form matched.
            if (RpcType.IsRequest(rpcType))
            {
                return new RequestRpcType(RpcType.GetRequestMethodRpcType(rpcType), this);
            }
            if (RpcType.IsResponse(rpcType))
            {
                return new ResponseRpcType(this, RpcType.GetResponseResultType(rpcType));
            }
            if (RpcType.IsRpcObjectMeta(rpcType))
            {
                return new RpcObjectMetaRpcType(this);
            }
            if (RpcType.IsRpcPropertyMeta(rpcType))
            {
                return new RpcPropertyMetaRpcType(this);
            }
            if (RpcType.IsNamedValue(rpcType))
            {
                return new NamedValueRpcType(this, RpcType.GetNamedValueIdType(rpcType));
            }
            if (RpcType.IsManyListRpcType(rpcType))
            {
                var itemType = RpcType.GetManyListItemType(rpcType);
                // The item converter comes through Parse, so it is cached and null-wrapped like
                // any top-level type.
                return new ManyListRpcType(itemType, Parse(itemType));
            }
            return ListRpcType.AsList(this, rpcType)
                ?? DictRpcType.AsDictRpcType(this, rpcType)
                ?? TupleRpcType.AsTuple(this, rpcType)
                ?? (RpcType.IsRpcObject(rpcType) ? new RpcObjectRpcType(this, rpcType) : null);
        }

        public RpcObjectMeta GetRpcObjectMeta(string rpcType)
        {
            // Any meta other than the seeded MethodSignature layout is resolved by
            // RpcObjectMeta.Resolve the first time it is asked for, then reused.
            return mMetas.GetOrAdd(rpcType, x => RpcObjectMeta.Resolve(this, x));
        }

        internal MethodSignature GetSignature(string methodPath)
        {
            return mSignatures.GetOrAdd(methodPath, LoadSignature);
        }

        /// <summary>
        /// The signatures of the two meta methods are known; any other is asked for.
        /// </summary>
        private MethodSignature LoadSignature(string methodPath)
        {
            var signatureMethod = ErtPath.GetGetMethodSignaturePath(mProtocol, methodPath);
            // The signature method's path depends on the protocol and on the method asked about.
            // Matching it here stops a lookup of the signature method's own signature, which would
            // otherwise call itself without end.
            if (methodPath == signatureMethod)
            {
                return new MethodSignature(METHOD_SIGNATURE_RPCTYPE, new[] { Parse("str") });
            }
            // The same guard applies to the object-meta method: its signature is fixed, so it
            // never goes through a server round trip.
            if (methodPath == ErtPath.GetGetRpcObjectMetaPath(mProtocol, methodPath))
            {
                return new MethodSignature(RpcType.RPC_OBJECT_META_PATH, new[] { Parse("str") });
            }
            // The reply decodes with the seeded MethodSignature layout, and each argument type
            // string is turned into a converter through Parse.
            var signature = (RpcObject)Call(signatureMethod, new object[] { methodPath });
            var argumentTypes = signature.Get<List<string>>("Arguments").Select(Parse).ToList();
            return new MethodSignature(signature.Get<string>("ReturnType"), argumentTypes);
        }

        /// <summary>
        /// The name comes from the server's definition of idType; a value it lacks is named by its
        /// number.
        /// </summary>
        public NamedValue CreateNamedValue(string idType, short value)
        {
            string name;
            // The name table is loaded once per idType. When the value is missing, TryGetValue
            // leaves name null, and that null is what NamedValue receives.
            mNamedValueNames.GetOrAdd(idType, LoadNamedValueNames).TryGetValue(value, out name);
            return new NamedValue(idType, value, name);
        }

        private Dictionary<short, string> LoadNamedValueNames(string idType)
        {
            var method = ErtPath.NormalizePath(mProtocol, NAMEDVALUE_DEFINITION_METHOD, idType);
            var pairs = (List<RpcObject>)Call(method, new object[] { idType });
            // Value arrives as an int and is cast to short. ToDictionary throws when two entries
            // share a value.
            return pairs.ToDictionary(x => (short)x.Get<int>("Value"), x => x.Get<string>("Name"));
        }

        /// <summary>
        /// The rpc type string for a value sent as "object".
        /// </summary>
        public string ParseTypeString(object value)
        {
            // A value that carries its own type string takes precedence over its runtime type. The
            // value must not be null, since GetType is called on it otherwise.
            var hasTypeString = value as IHasRpcTypeString;
            if (hasTypeString != null)
            {
                return hasTypeString.TypeString;
            }
            return GetTypeString(value.GetType());
        }

        private static string GetTypeString(Type type)
        {
            // TypeCode covers the primitive names. An enum reports its underlying type's code, so
            // an int-based enum maps to "int".
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return "bool";
                case TypeCode.Byte: return "byte";
                case TypeCode.Int16: return "short";
                case TypeCode.Int32: return "int";
                case TypeCode.Int64: return "long";
                case TypeCode.Single: return "single";
                case TypeCode.Double: return "double";
                case TypeCode.Decimal: return "decimal";
                case TypeCode.DateTime: return "datetime";
                case TypeCode.String: return "str";
            }
            if (type == typeof(object))
            {
                return "object";
            }
            if (type == typeof(Guid))
            {
                return "guid";
            }
            if (type == typeof(byte[]))
            {
                return "bin";
            }
            if (type == typeof(DFDataTable))
            {
                return "table";
            }
            // Nullable unwraps to its inner name, List becomes [x] and a Dictionary with string
            // keys becomes {str:x}. For example, List<int?> gives "[int]", while Dictionary<int,
            // string> falls through to the throw.
            if (type.IsGenericType)
            {
                var def = type.GetGenericTypeDefinition();
                var args = type.GetGenericArguments();
                if (def == typeof(Nullable<>))
                {
                    return GetTypeString(args[0]);
                }
                if (def == typeof(List<>))
                {
                    return "[" + GetTypeString(args[0]) + "]";
                }
                if (def == typeof(Dictionary<,>) && args[0] == typeof(string))
                {
                    return "{str:" + GetTypeString(args[1]) + "}";
                }
            }
            throw new JsonRpcException(type + " has no rpc type string");
        }

        private static string ToJson(IRpcType rpcType, object val)
        {
            using (var sw = new StringWriter())
            {
                // The writer's using block ends before sw.ToString(), so the text is read only
                // after the writer is finished.
                using (var writer = new JsonWriter(sw))
                {
                    rpcType.ToJson(writer, val);
                }
                return sw.ToString();
            }
        }

        private static object FromJson(IRpcType rpcType, string json)
        {
            var reader = new ForwardReader(json);
            // Next moves onto the first token, where every converter expects to start.
            reader.Next();
            return rpcType.FromJson(reader);
        }
    }
}
