/*
 * Reference to a bool list configuration item whose default, when none is given, is
 * EnumerableUtil.Null<bool>(). Only the internal constructor supplies a name; the others stay
 * unbound until Init.
 */
using System;
using System.Collections.Generic;
using Rallevex.Utils.Collections;

namespace Rallevex.Utils.Configuration
{
    [Serializable]
    [ConfigurationItemRef(ItemDataType.BoolList)]
    public class BoolListConfigRef : ConfigRefBase<IEnumerable<bool>>
    {
        public BoolListConfigRef() : this(EnumerableUtil.Null<bool>()) { }

        public BoolListConfigRef(IEnumerable<bool> defaultValue) : this(null, defaultValue) { }

        internal BoolListConfigRef(string name, IEnumerable<bool> defaultValue) : base(name, defaultValue) { }
    }
}
