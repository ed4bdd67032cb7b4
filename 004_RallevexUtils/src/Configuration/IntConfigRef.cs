/*
 * Reference to an integer configuration item. A default is required, and the internal constructor
 * also binds the name.
 */
using System;

namespace Rallevex.Utils.Configuration
{
    /// <summary>与<see cref="Config"/>中的一个Integer项对应的引用。</summary>
    [Serializable]
    [ConfigurationItemRef(ItemDataType.Integer)]
    public class IntConfigRef : ConfigRefBase<int>
    {
        public IntConfigRef(int defaultValue) : this(null, defaultValue) { }

        internal IntConfigRef(string name, int defaultValue) : base(name, defaultValue) { }
    }
}
