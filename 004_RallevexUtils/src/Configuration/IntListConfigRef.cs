/*
 * Reference to an integer list configuration item defaulting to EnumerableUtil.Null<int>(). Only
 * the internal constructor supplies a name; the others stay unbound until Init.
 */
using System;
using System.Collections.Generic;
using Rallevex.Utils.Collections;

namespace Rallevex.Utils.Configuration
{
    [Serializable]
    [ConfigurationItemRef(ItemDataType.IntegerList)]
    public class IntListConfigRef : ConfigRefBase<IEnumerable<int>>
    {
        public IntListConfigRef() : this(EnumerableUtil.Null<int>()) { }

        public IntListConfigRef(IEnumerable<int> defaultValue) : this(null, defaultValue) { }

        internal IntListConfigRef(string name, IEnumerable<int> defaultValue) : base(name, defaultValue) { }
    }
}
