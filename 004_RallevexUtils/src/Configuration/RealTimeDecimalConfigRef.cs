/*
 * Real-time config references for decimal values, as a single value, a hashtable and a list, each
 * tagged with its matching ItemDataType; the public constructors pass a null name.
 */
using System;
using System.Collections.Generic;

namespace Rallevex.Utils.Configuration
{
    [ConfigurationItemRef(ItemDataType.Decimal)]
    public class RealTimeDecimalConfigRef : RealTimeConfigRefBase<decimal>
    {
        public RealTimeDecimalConfigRef(decimal defaultValue) : this(null, defaultValue) { }
        /// <summary>
        /// Decimal.Equals compares numeric value, so a change from 1.0m to 1.00m raises no Changed
        /// event.
        /// </summary>
        internal RealTimeDecimalConfigRef(string name, decimal defaultValue)
            : base(name, defaultValue, Decimal.Equals)
        {
        }
    }

    [ConfigurationItemRef(ItemDataType.DecimalHashtable)]
    public class RealTimeDecimalHashtableConfigRef : RealTimeHashtableConfigRefBase<decimal, DecimalHashtable>
    {
        public RealTimeDecimalHashtableConfigRef() : base() { }

        public RealTimeDecimalHashtableConfigRef(DecimalHashtable defaultValue) : this(null, defaultValue) { }
        internal RealTimeDecimalHashtableConfigRef(string name, DecimalHashtable defaultValue)
            : base(name, defaultValue)
        {
        }
    }

    /// <summary>
    /// Lists compare element-wise through the base, so [1.0m] and [1.00m] are equal as well.
    /// </summary>
    [ConfigurationItemRef(ItemDataType.DecimalList)]
    public class RealTimeDecimalListConfigRef : RealTimeListConfigRefBase<decimal>
    {
        public RealTimeDecimalListConfigRef() : base() { }

        public RealTimeDecimalListConfigRef(IEnumerable<decimal> defaultValue) : this(null, defaultValue) { }
        internal RealTimeDecimalListConfigRef(string name, IEnumerable<decimal> defaultValue)
            : base(name, defaultValue)
        {
        }
    }
}
