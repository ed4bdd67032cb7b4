/*
 * String-keyed int dictionary for configuration, created empty or copied from a given dictionary.
 */
using System;
using System.Collections.Generic;

namespace Rallevex.Utils.Configuration
{
    [Serializable]
    public sealed class IntHashtable : HashtableBase<int>
    {
        public IntHashtable() { }
        public IntHashtable(IDictionary<string, int> dict) : base(dict) { }
    }
}
