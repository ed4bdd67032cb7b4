/*
 * Static wrappers for IDictionary operations, with Ctor0 creating a Hashtable. The indexer, HasKey
 * and Remove pass every key through TypeMarshal.Normalize first, so a key written and a key read
 * match when they normalize alike.
 */
using System;
using System.Collections;
using System.Linq;

using Rallevex.Json;
using Rallevex.Utils;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// Metaclass with class members
    /// </summary>
    internal static class DictionaryMethods
    {
        public static IDictionary Ctor0()
        {
            return new Hashtable();
        }

        public static void Index_Setter([ThisArg]IDictionary self, object index, object value)
        {
            self[TypeMarshal.Normalize(index)] = value;
        }

        public static object Index_Getter([ThisArg]IDictionary self, object index)
        {
            // For a Hashtable from Ctor0, a missing key yields null rather than throwing.
            return self[TypeMarshal.Normalize(index)];
        }

        /// <summary>
        /// The count is returned boxed as an object.
        /// </summary>
        public static object GetLength([ThisArg]IDictionary self)
        {
            return self.Count;
        }

        public static void Clear([ThisArg]IDictionary self)
        {
            self.Clear();
        }

        public static bool HasKey([ThisArg]IDictionary self, object key)
        {
            return self.Contains(TypeMarshal.Normalize(key));
        }

        public static void Remove([ThisArg]IDictionary self, object key)
        {
            self.Remove(TypeMarshal.Normalize(key));
        }

        /// <summary>
        /// Keys and values are copied into new lists, so changing a list leaves the dictionary
        /// unchanged; for a Hashtable the order is unspecified.
        /// </summary>
        public static IList GetKeys([ThisArg]IDictionary self)
        {
            return new ArrayList(self.Keys);
        }

        public static IList GetValues([ThisArg]IDictionary self)
        {
            return new ArrayList(self.Values);
        }
    }
}
