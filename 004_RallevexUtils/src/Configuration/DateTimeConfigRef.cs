/*
 * Reference to a DateTime configuration item. A default is required, and the internal constructor
 * also binds the name.
 */
using System;

namespace Rallevex.Utils.Configuration
{
    [Serializable]
    [ConfigurationItemRef(ItemDataType.DateTime)]
    public class DateTimeConfigRef : ConfigRefBase<DateTime>
    {
        public DateTimeConfigRef(DateTime defaultValue) : this(null, defaultValue) { }

        internal DateTimeConfigRef(string name, DateTime defaultValue) : base(name, defaultValue) { }
    }
}
