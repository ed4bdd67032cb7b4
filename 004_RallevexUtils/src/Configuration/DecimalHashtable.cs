/*
 * String-keyed decimal dictionary for configuration, created empty or copied from a given
 * dictionary.
 */
using System;
using System.Collections.Generic;

namespace Rallevex.Utils.Configuration
{
    [Serializable]
    public sealed class DecimalHashtable : HashtableBase<Decimal>
    {
        public DecimalHashtable() { }
        public DecimalHashtable(IDictionary<string, Decimal> dict) : base(dict) { }
    }
}
