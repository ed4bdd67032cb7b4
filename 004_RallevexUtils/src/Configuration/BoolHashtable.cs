/*
 * String-keyed bool dictionary for configuration, created empty or copied from a given dictionary.
 */
using System;
using System.Collections.Generic;

namespace Rallevex.Utils.Configuration
{
    [Serializable]
    public sealed class BoolHashtable : HashtableBase<bool>
    {
        public BoolHashtable() { }
        public BoolHashtable(IDictionary<string, bool> dict) : base(dict) { }
    }
}
