/*
 * Holds one untyped value checked by ValidValueType before it is stored, and compares items by
 * name and data type only, which ConfigurationCenter.Update uses to accept a repeated definition
 * of the same item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rallevex.Utils.Configuration
{
    public sealed class ConfigurationItem : BaseConfigurationItem, IEquatable<ConfigurationItem>
    {
        private object mValue;

        public ConfigurationItem(string name, ItemDataType type) : this(name, type, null, null, Enumerable.Empty<IMetadata>())
        {
        }

        public ConfigurationItem(string name, ItemDataType type, Type enumType, string logicName, IEnumerable<IMetadata> metadatas) : base(name, type, enumType, logicName, metadatas)
        {
        }

        public override object Value
        {
            get
            {
                return mValue;
            }
            set
            {
                // Null skips the type check, so any item can be cleared.
                if (value != null) ValidValueType(value);
                mValue = value;
            }
        }

        #region Euq

        public bool Equals(ConfigurationItem other)
        {
            if (other == null)
            {
                return false;
            }
            // The stored value takes no part, so two items with different values still count as
            // equal.
            return DataType == other.DataType && Name == other.Name;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ConfigurationItem);
        }

        public override int GetHashCode()
        {
            // A constant hash keeps any two equal items hashing alike.
            return 0;
        }

        #endregion
    }
}
