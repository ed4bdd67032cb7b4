/*
 * Sealed reference to a DateTime list configuration item whose default, when none is given, is
 * EnumerableUtil.Null<DateTime>(). Only the internal constructor supplies a name; the others wait
 * for Init.
 */
using System;
using System.Collections.Generic;
using Rallevex.Utils.Collections;

namespace Rallevex.Utils.Configuration
{
    [Serializable]
    [ConfigurationItemRef(ItemDataType.DateTimeList)]
    public sealed class DateTimeListConfigRef : ConfigRefBase<IEnumerable<DateTime>>
    {
        public DateTimeListConfigRef() : this(EnumerableUtil.Null<DateTime>()) { }

        public DateTimeListConfigRef(IEnumerable<DateTime> defaultValue) : this(null, defaultValue) { }

        internal DateTimeListConfigRef(string name, IEnumerable<DateTime> defaultValue) : base(name, defaultValue) { }
    }
}
