/*
 * Reference to a decimal list configuration item defaulting to EnumerableUtil.Null<decimal>().
 * Unlike the other list references, its constructor taking a name is public, so callers can bind
 * it directly.
 */
using System;
using System.Collections.Generic;
using Rallevex.Utils.Collections;

namespace Rallevex.Utils.Configuration
{
    [Serializable]
    [ConfigurationItemRef(ItemDataType.DecimalList)]
    public class DecimalListConfigRef : ConfigRefBase<IEnumerable<decimal>>
    {
        public DecimalListConfigRef() : this(EnumerableUtil.Null<decimal>()) { }

        public DecimalListConfigRef(IEnumerable<decimal> defaultValue) : this(null, defaultValue) { }

        public DecimalListConfigRef(string name, IEnumerable<decimal> defaultValue) : base(name, defaultValue) { }
    }
}
