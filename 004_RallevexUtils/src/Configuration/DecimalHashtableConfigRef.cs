/*
 * Reference to a decimal hashtable configuration item. The base class marks a given default
 * read-only, and the internal constructor binds the name at once.
 */
using System;

namespace Rallevex.Utils.Configuration
{
    [Serializable]
    [ConfigurationItemRef(ItemDataType.DecimalHashtable)]
    public class DecimalHashtableConfigRef : HashtableConfigRefBase<decimal, DecimalHashtable>
    {
        public DecimalHashtableConfigRef() { }
        public DecimalHashtableConfigRef(DecimalHashtable defaultValue) : this(null, defaultValue) { }

        internal DecimalHashtableConfigRef(string name, DecimalHashtable defaultValue) : base(name, defaultValue) { }
    }
}
