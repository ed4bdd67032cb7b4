/*
 * Reference to a decimal configuration item. A default is required, and the internal constructor
 * also binds the name.
 */
using System;

namespace Rallevex.Utils.Configuration
{
    [Serializable]
    [ConfigurationItemRef(ItemDataType.Decimal)]
    public class DecimalConfigRef: ConfigRefBase<decimal>
    {
        
        public DecimalConfigRef(decimal defaultValue) : this(null, defaultValue) { }

        internal DecimalConfigRef(string name, decimal defaultValue) : base(name, defaultValue) { }
    }
   
}
