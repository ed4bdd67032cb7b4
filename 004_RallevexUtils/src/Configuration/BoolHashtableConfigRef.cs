/*
 * Reference to a bool hashtable configuration item. The base class marks a given default
 * read-only, and the internal constructor binds the name at once.
 */
using System;

namespace Rallevex.Utils.Configuration
{
    [Serializable]
    [ConfigurationItemRef(ItemDataType.BoolHashtable)]
    public class BoolHashtableConfigRef : HashtableConfigRefBase<bool, BoolHashtable>
    {
        public BoolHashtableConfigRef() { }
        public BoolHashtableConfigRef(BoolHashtable defaultValue) : this(null, defaultValue) { }

        internal BoolHashtableConfigRef(string name, BoolHashtable defaultValue) : base(name, defaultValue) { }
    }
}
