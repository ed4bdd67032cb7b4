/*
 * Attribute placed on a reference class to record which ItemDataType it binds to. It applies to
 * classes only, and at most once per class.
 */
using System;

namespace Rallevex.Utils.Configuration
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ConfigurationItemRefAttribute:Attribute
    {
        private ItemDataType itemType;

        public ConfigurationItemRefAttribute(ItemDataType itemType)
        {
            this.ItemType = itemType;
        }

        public ItemDataType ItemType
        {
            get { return itemType; }
            set { itemType = value; }
        }
    }

}
