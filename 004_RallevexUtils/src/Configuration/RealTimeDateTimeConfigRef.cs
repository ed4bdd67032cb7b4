/*
 * Real-time config references for DateTime values, as a single value, a hashtable and a list, each
 * bound to its ItemDataType by attribute; the public constructors pass a null name.
 */
using System;
using System.Collections.Generic;

namespace Rallevex.Utils.Configuration
{
    [ConfigurationItemRef(ItemDataType.DateTime)]
    public class RealTimeDateTimeConfigRef : RealTimeConfigRefBase<DateTime>
    {
        public RealTimeDateTimeConfigRef(DateTime defaultValue) : this(null, defaultValue) { }
        /// <summary>
        /// DateTime.Equals compares ticks only, so two values with the same ticks but a different
        /// Kind count as unchanged.
        /// </summary>
        internal RealTimeDateTimeConfigRef(string name, DateTime defaultValue)
            : base(name, defaultValue, DateTime.Equals)
        {
        }
    }

    [ConfigurationItemRef(ItemDataType.DateTimeHashtable)]
    public class RealTimeDateTimeHashtableConfigRef : RealTimeHashtableConfigRefBase<DateTime, DateTimeHashtable>
    {
        public RealTimeDateTimeHashtableConfigRef() : base() { }

        /// <summary>
        /// The hashtable and list variants take their reference and element-wise comparison from
        /// their bases.
        /// </summary>
        public RealTimeDateTimeHashtableConfigRef(DateTimeHashtable defaultValue) : this(null, defaultValue) { }
        internal RealTimeDateTimeHashtableConfigRef(string name, DateTimeHashtable defaultValue)
            : base(name, defaultValue)
        {
        }
    }

    [ConfigurationItemRef(ItemDataType.DateTimeList)]
    public class RealTimeDateTimeListConfigRef : RealTimeListConfigRefBase<DateTime>
    {
        public RealTimeDateTimeListConfigRef() : base() { }

        public RealTimeDateTimeListConfigRef(IEnumerable<DateTime> defaultValue) : this(null, defaultValue) { }
        internal RealTimeDateTimeListConfigRef(string name, IEnumerable<DateTime> defaultValue)
            : base(name, defaultValue)
        {
        }
    }
}
