/*
 * Reference to an integer hashtable configuration item. A default passed in is made read-only by
 * the base class, and the internal constructor binds the name.
 */
using System;

namespace Rallevex.Utils.Configuration
{
    [Serializable]
    [ConfigurationItemRef(ItemDataType.IntegerHashtable)]
    public class IntHashtableConfigRef : HashtableConfigRefBase<int, IntHashtable>
    {
        public IntHashtableConfigRef() { }

        public IntHashtableConfigRef(IntHashtable defaultValue) : this(null, defaultValue) { }

        internal IntHashtableConfigRef(string name, IntHashtable defaultValue) : base(name, defaultValue) { }
    }
}
