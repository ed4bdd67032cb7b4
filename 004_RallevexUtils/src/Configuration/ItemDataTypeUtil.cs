/*
 * Translates between configuration value kinds and CLR types. ToType maps an ItemDataType, with
 * the switched-container flag masked off, to the runtime type of its values. ToItemDataType does
 * the reverse lookup from a fixed dictionary. ItemRefToItemDataType reads the kind that a
 * config-ref class declares in its ConfigurationItemRefAttribute, through a cache keyed by the ref
 * type.
 */
using System;
using System.Collections.Generic;
using Rallevex.Utils.Collections;

namespace Rallevex.Utils.Configuration
{
    public static class ItemDataTypeUtil
    {
        /// <summary>
        /// Built over ResolveItemData, which supplies the ItemDataType for a given ref type when it
        /// is looked up.
        /// </summary>
        static IOnLoadObjectCache<Type, ItemDataType> ItemRefDataMap = new OnLoadObjectCache<Type, ItemDataType>(ResolveItemData);

        internal static Type ToType(this ItemDataType enumType)
        {
            // Clearing the flag lets a switched kind map to the same type as its plain kind.
            enumType &= ~ItemDataType.SwitchedContainerFlag;
            switch (enumType)
            {
                case ItemDataType.Bool:
                    return Type<bool>.V;
                case ItemDataType.DateTime:
                    return Type<DateTime>.V;
                case ItemDataType.Decimal:
                    return Type<Decimal>.V;
                case ItemDataType.Integer:
                    return Type<Int32>.V;
                case ItemDataType.String:
                    return Type<String>.V;
                case ItemDataType.BoolList:
                    return Type<IEnumerable<bool>>.V;
                case ItemDataType.DateTimeList:
                    return Type<IEnumerable<DateTime>>.V;
                case ItemDataType.DecimalList:
                    return Type<IEnumerable<Decimal>>.V;
                case ItemDataType.IntegerList:
                    return Type<IEnumerable<Int32>>.V;
                case ItemDataType.StringList:
                    return Type<IEnumerable<String>>.V;
                // Hashtable kinds map to the library's concrete hashtable classes, not to the
                // IDictionary types used as keys in ItemDataHash.
                case ItemDataType.BoolHashtable:
                    return Type<BoolHashtable>.V;
                case ItemDataType.DateTimeHashtable:
                    return Type<DateTimeHashtable>.V;
                case ItemDataType.DecimalHashtable:
                    return Type<DecimalHashtable>.V;
                case ItemDataType.IntegerHashtable:
                    return Type<IntHashtable>.V;
                case ItemDataType.StringHashtable:
                    return Type<StringHashtable>.V;
                // Any value that, once the flag is cleared, matches none of the listed kinds is
                // reported through PCheck and then raises a RallevexLibException.
                default:
                    PCheck.UnknownEnumValue(enumType);
                    throw new RallevexLibException("Internal error: 0cca30fa-37ab-4f0b-98c2-1695b9d278bf");
            }
        }

        internal static ItemDataType ItemRefToItemDataType(Type type)
        {
            return ItemRefDataMap[type];
        }

        private static ItemDataType ResolveItemData(Type type)
        {
            // For example, RealTimeBoolConfigRef carries ConfigurationItemRef(ItemDataType.Bool),
            // so this returns Bool; a type without the attribute fails the PCheck.IsNotNull check.
            var value = type.EGetAttribute<ConfigurationItemRefAttribute>();
            PCheck.IsNotNull(value, "[Configuration] ConfigItemRef类型'{0}'没有用ConfigurationItemRefAttribute标记", type.FullName);
            var baseType = value.ItemType;
            return baseType;
        }

        static IDictionary<Type, ItemDataType> ItemDataHash = CreateItemDataHash();

        private static IDictionary<Type, ItemDataType> CreateItemDataHash()
        {
            return new Dictionary<Type, ItemDataType>()
            {
                {typeof(Boolean), ItemDataType.Bool},
                {typeof(DateTime), ItemDataType.DateTime},
                {typeof(Decimal), ItemDataType.Decimal},
                {typeof(Int32), ItemDataType.Integer},
                {typeof(String), ItemDataType.String},
                {typeof(IEnumerable<Boolean>), ItemDataType.BoolList},
                {typeof(IEnumerable<DateTime>), ItemDataType.DateTimeList},
                {typeof(IEnumerable<Decimal>), ItemDataType.DecimalList},
                {typeof(IEnumerable<Int32>), ItemDataType.IntegerList},
                {typeof(IEnumerable<String>), ItemDataType.StringList},
                {typeof(IDictionary<string, Boolean>), ItemDataType.BoolHashtable},
                {typeof(IDictionary<string, DateTime>), ItemDataType.DateTimeHashtable},
                {typeof(IDictionary<string, Decimal>), ItemDataType.DecimalHashtable},
                {typeof(IDictionary<string, Int32>), ItemDataType.IntegerHashtable},
                {typeof(IDictionary<string, String>), ItemDataType.StringHashtable}
            };
        }

        /// <summary>
        /// Lookup is by exact type, so a subtype or a concrete hashtable class such as
        /// BoolHashtable is not found, and the dictionary indexer throws KeyNotFoundException.
        /// </summary>
        public static ItemDataType ToItemDataType(Type type)
        {
            return ItemDataHash[type];
        }
    }
}
