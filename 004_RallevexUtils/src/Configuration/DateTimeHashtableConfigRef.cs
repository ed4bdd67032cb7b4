/*
 * Reference to a DateTime hashtable configuration item. The base class marks a given default
 * read-only, and the internal constructor binds the name at once.
 */
using System;

namespace Rallevex.Utils.Configuration
{
    [Serializable]
    [ConfigurationItemRef(ItemDataType.DateTimeHashtable)]
    public class DateTimeHashtableConfigRef : HashtableConfigRefBase<DateTime, DateTimeHashtable>
    {
        public DateTimeHashtableConfigRef() { }
        public DateTimeHashtableConfigRef(DateTimeHashtable defaultValue) : this(null, defaultValue) { }

        internal DateTimeHashtableConfigRef(string name, DateTimeHashtable defaultValue) : base(name, defaultValue) { }
    }
}
