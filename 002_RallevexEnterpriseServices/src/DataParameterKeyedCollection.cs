/*
 * Parameters are keyed by ParameterName using case-sensitive ordinal comparison, so "@Id" and
 * "@id" are distinct keys, and adding a second parameter with the same name throws.
 */
using System;
using Rallevex.Utils;
using System.Collections.ObjectModel;
using System.Data;

namespace Rallevex.EnterpriseServices
{
    internal sealed class DataParameterKeyedCollection : KeyedCollection<string, IDbDataParameter>
    {
        public DataParameterKeyedCollection()
            : base(StringComparer.Ordinal)
        {
        }

        protected override string GetKeyForItem(IDbDataParameter item)
        {
            return item.ParameterName;
        }
    }
}
