/*
 * Tests and cuts the string type descriptors used by the RPC layer: request and response tags,
 * tuples, lists, dictionaries, one-to-many and named-value wrappers, object paths and the two meta
 * paths. Each Is* test checks only length, first and last characters or a fixed prefix or suffix,
 * never the inside. Each Get* helper assumes its Is* test already passed and just cuts the string.
 */
using System;

namespace Rallevex.JsonRpc.Client
{
    internal static class RpcType
    {
        private const string RESPONSE_RPCTYPE = "$Response";
        private const string REQUEST_RPCTYPE = "$Request";

        public const string RPC_PROPERTY_META_PATH = "/sbin/RpcPropertyMeta";
        public const string RPC_OBJECT_META_PATH = "/sbin/RpcObjectMeta";

        private const string ONETOMANY_PREFIX = "onetomany(/";
        private const string NAMEDVALUE_PREFIX = "namedvalue(/";

        public static string ToResponseRpcType(string resultType)
        {
            return RESPONSE_RPCTYPE + resultType;
        }

        public static string ToRequestRpcType(string methodPath)
        {
            // do not validify here
            return REQUEST_RPCTYPE + methodPath;
        }

        public static bool IsResponse(string rpcType)
        {
            return StartsWith(rpcType, RESPONSE_RPCTYPE);
        }

        public static bool IsRequest(string rpcType)
        {
            return StartsWith(rpcType, REQUEST_RPCTYPE);
        }

        public static string GetResponseResultType(string rpcType)
        {
            return rpcType.Substring(RESPONSE_RPCTYPE.Length);
        }

        public static string GetRequestMethodRpcType(string rpcType)
        {
            return rpcType.Substring(REQUEST_RPCTYPE.Length);
        }

        public static bool IsTuple(string rpcType)
        {
            return IsPreSuffix(rpcType, '(', ')');
        }
        
        public static bool IsRpcPropertyMeta(string rpcType)
        {
            return EndsWith(rpcType, RPC_PROPERTY_META_PATH);
        }

        public static bool IsRpcObjectMeta(string rpcType)
        {
            // The path is 19 characters, so the length must exceed 18, the string must start with
            // '/' and end with the full path; the path itself qualifies.
            return IsPreSuffix(rpcType, RPC_OBJECT_META_PATH.Length - 1, '/', RPC_OBJECT_META_PATH);
        }

        public static bool IsNamedValue(string rpcType)
        {
            // The prefix is 12 characters, so the string must be longer than the prefix and end
            // with ')', e.g. "namedvalue(/a)".
            return IsPreSuffix(rpcType, NAMEDVALUE_PREFIX.Length, NAMEDVALUE_PREFIX, ')');
        }

        public static bool IsManyListRpcType(string rpcType)
        {
            // The prefix is 11 characters but the length must exceed 12, so "onetomany(/)" (12) is
            // rejected while "onetomany(/x)" passes.
            return IsPreSuffix(rpcType, ONETOMANY_PREFIX.Length + 1, ONETOMANY_PREFIX, ')');
        }

        public static string GetManyListItemType(string rpcType)
        {
            // Keeps everything from the '/' at index 10 up to, but not including, the final ')':
            // "onetomany(/a/B)" gives "/a/B".
            return rpcType.Substring(10, rpcType.Length - 11);
        }

        public static bool IsListType(string rpcType)
        {
            return IsPreSuffix(rpcType, '[', ']');
        }

        public static bool IsDictType(string rpcType)
        {
            return IsPreSuffix(rpcType, '{', '}');
        }
        
        /// <summary>
        /// Any string of two or more characters starting with '/' counts, which also covers both
        /// meta paths.
        /// </summary>
        public static bool IsRpcObject(string rpcType)
        {
            var len = rpcType.Length;
            if (len < 2)
            {
                return false;
            }
            if (rpcType[0] != '/')
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Drops the first and last character, e.g. "[int]" gives "int".
        /// </summary>
        public static string GetListElementType(string rpcType)
        {
            return rpcType.Substring(1, rpcType.Length - 2);
        }

        /// <summary>
        /// Only "str" is accepted as a key type; the error quotes the whole descriptor, not just
        /// the key.
        /// </summary>
        public static void ValidKeyType(string rpcType, string keyRpcType)
        {
            // meta定义的约束
            if (keyRpcType != "str")
            {
                throw new JsonRpcException("dict only support str key type, not: " + rpcType);
            }
        }

        /// <summary>
        /// For example, in "{str:[int]}" (length 11) the colon is at 4, so the key is Substring(1,
        /// 3) = "str" and the value is Substring(5, 5) = "[int]".
        /// </summary>
        public static void GetDictKeyValueType(string rpcType, out string keyRpcType, out string valueRpcType)
        {
            int i = IndexOfColonWithQuote(rpcType);
            keyRpcType = rpcType.Substring(1, i - 1); // { 之后
            valueRpcType = rpcType.Substring(i + 1, rpcType.Length - i - 2); // : 之后 } 之前
        }

        /// <summary>
        /// Scans from after the opening '{', counting nested braces, and returns the first ':' at
        /// depth zero, so "{str:{str:int}}" splits at index 4, not at the inner colon. Only braces
        /// change the depth. Throws when there is no top-level colon.
        /// </summary>
        private static int IndexOfColonWithQuote(string rpcType)
        {
            var depth = 0;
            for (var i = 1; i < rpcType.Length; ++i)
            {
                var c = rpcType[i];
                if (c == '{')
                {
                    ++depth;
                }
                else if (c == '}')
                {
                    --depth;
                }
                else if (c == ':')
                {
                    if (depth == 0)
                    {
                        return i;
                    }
                }
            }
            throw new JsonRpcException("bad dict rpc type: " + rpcType);
        }

        private static bool IsPreSuffix(string rpcType, int minLen, string prefix, char suffix)
        {
            return rpcType.Length > minLen && StartsWith(rpcType, prefix) && EndsWith(rpcType, suffix);
        }

        private static bool IsPreSuffix(string rpcType, int minLen, char prefix, string suffix)
        {
            return rpcType.Length > minLen && StartsWith(rpcType, prefix) && EndsWith(rpcType, suffix);
        }

        /// <summary>
        /// Requires more than two characters, so an empty "[]" or "{}" does not match. The length
        /// test runs first, so the indexers below never see an empty string.
        /// </summary>
        private static bool IsPreSuffix(string rpcType, char prefix, char suffix)
        {
            return rpcType.Length > 2 && StartsWith(rpcType, prefix) && EndsWith(rpcType, suffix);
		}

        /// <summary>
        /// Indexes directly and would throw on an empty string; every caller checks the length
        /// first.
        /// </summary>
        private static bool StartsWith(string s, char first)
        {
            return s[0] == first;
        }

        private static bool StartsWith(string s, string prefix)
        {
            return s.StartsWith(prefix, StringComparison.Ordinal);
        }

        private static bool EndsWith(string s, char ends)
        {
            return s[s.Length - 1] == ends;
        }

        private static bool EndsWith(string s, string suffix)
        {
            return s.EndsWith(suffix, StringComparison.Ordinal);
        }

        /// <summary>
        /// Keeps everything from the '/' at index 11 up to the final ')': "namedvalue(/a/B)" gives
        /// "/a/B".
        /// </summary>
        public static string GetNamedValueIdType(string rpcType)
        {
            return rpcType.Substring(11, rpcType.Length - 12);
        }
    }
}
