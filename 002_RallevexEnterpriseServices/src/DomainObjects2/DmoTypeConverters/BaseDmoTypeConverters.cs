/*
 * Chooses the converter between a property's type and its database value, keeping one per type
 * description in a thread-safe cache. A nullable type gets a NullableTypeDmoTypeConverter wrapped
 * around the converter for its underlying type. Non-nullable types are chosen by TypeKind, and
 * Money and NamedValue converters are built as closed generic types through reflection. A type
 * with no matching kind throws RallevexLibException.
 */
using System;
using System.Collections.Concurrent;
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DmoTypeConverters {
    internal static class BaseDmoTypeConverters {
        public static IDmoTypeConverter Get(IPropertyDesc dmoProp) {
            return Get(dmoProp.Type);
        }
        /// <summary>
        /// GetOrAdd can run GetByType more than once for the same type under concurrent calls, but
        /// only one result is stored and every caller gets that one.
        /// </summary>
        public static IDmoTypeConverter Get(ITypeDesc type) {
            return mConverters.GetOrAdd(type, GetByType);
        }
        private static readonly ConcurrentDictionary<ITypeDesc, IDmoTypeConverter> mConverters = new ConcurrentDictionary<ITypeDesc, IDmoTypeConverter>();
        private static IDmoTypeConverter GetByType(ITypeDesc type) {
            // Example: a nullable int reports AllowNull, is unwrapped to int, gets
            // SimpleValueConverter<Int32>, and that converter is wrapped to handle null.
            if (type.AllowNull) {
                return new NullableTypeDmoTypeConverter(GetNonNullable(type.UnWrapNullable()));
            }
            else {
                return GetNonNullable(type);
            }
        }

        private static IDmoTypeConverter GetNonNullable(ITypeDesc desc) {
            // Primitive kinds and string map to SimpleValueConverter, and Bytes and Guid map to
            // DirectTypeConverter. LookupValue uses its own converter, which stores values as
            // Int32.
            switch (desc.Kind) {
                case TypeKind.Bool:
                    return new SimpleValueConverter<bool>();
                case TypeKind.Byte:
                    return new SimpleValueConverter<byte>();
                case TypeKind.Short:
                    return new SimpleValueConverter<Int16>();
                case TypeKind.Int:
                    return new SimpleValueConverter<Int32>();
                case TypeKind.Long:
                    return new SimpleValueConverter<Int64>();
                case TypeKind.Float:
                    return new SimpleValueConverter<float>();
                case TypeKind.Double:
                    return new SimpleValueConverter<double>();
                case TypeKind.Decimal:
                    return new SimpleValueConverter<decimal>();
                case TypeKind.DateTime:
                    return new SimpleValueConverter<DateTime>();
                case TypeKind.String:
                    return new SimpleValueConverter<string>();
                case TypeKind.Money:
                    return GetMoneyConverter(desc);
                case TypeKind.NamedValue:
                    return GetNamedValueConverter(desc);
                case TypeKind.LookupValue:
                    return new LookupValueTypeConverter();
                case TypeKind.Bytes:
                    return new DirectTypeConverter<Byte[]>();
                case TypeKind.Guid:
                    return new DirectTypeConverter<Guid>();
                // Of the Enum kind only EntityKey itself is handled; anything else falls to the
                // exception below. DotNetTypeDesc reports the EntityKey struct as Object.
                case TypeKind.Object:
                case TypeKind.Enum:
                    // EntityKey<T>是Special的，这里只处理EntityKey，但不处理更变态的，如EntityKey<X>?
                    if (ReferenceEquals(desc, TypeDesc.Get(typeof(EntityKey)))) {
                        return new EntityKeyDmoTypeConverter();
                    }
                    // A non-matching Object or Enum kind leaves the switch and reaches the throw
                    // below.
                    break;
            }
            throw new RallevexLibException(desc.FullName + "不是基本的Dmo类型");
        }

        /// <summary>
        /// IsMoneyType returns the generic argument of the Money type. Example: for Money&lt;X&gt;
        /// it yields X, and the result is a MoneyDmoTypeConverter&lt;X&gt;. A type that is not a
        /// Money type throws.
        /// </summary>
        private static IDmoTypeConverter GetMoneyConverter(ITypeDesc type) {
            Type genType;
            if (Money.IsMoneyType(type, out genType)) {
                return (IDmoTypeConverter)Activator.CreateInstance(typeof(MoneyDmoTypeConverter<>).MakeGenericType(genType));
            }
            else {
                throw new RallevexLibException("Internal error: 84faae08-cbf6-4399-80e7-f5a3813abd74");
            }
        }
        /// <summary>
        /// The storage type of the NamedValue's type argument picks a byte or an Int16 converter.
        /// Any other storage type is reported by PCheck.UnknownEnumValue and then throws.
        /// </summary>
        private static IDmoTypeConverter GetNamedValueConverter(ITypeDesc type) {
            Type targetType;
            if (NamedValue.IsNamedValueType(type, out targetType)) {
                NamedValueStorageType sttype = NamedValue.GetStorageType(targetType);
                switch (sttype) {
                    case NamedValueStorageType.Byte:
                        return (IDmoTypeConverter)Activator.CreateInstance(typeof(NamedValueByteDmoTypeConverter<>).MakeGenericType(targetType));
                    case NamedValueStorageType.Int16:
                        return (IDmoTypeConverter)Activator.CreateInstance(typeof(NamedValueInt16DmoTypeConverter<>).MakeGenericType(targetType));
                    default:
                        PCheck.UnknownEnumValue(NamedValue.GetStorageType(targetType));
                        throw new RallevexLibException("Internal error: 9ef39ca1-5551-4bd5-8ea2-34312da6abea");
                }
            }
            else {
                throw new RallevexLibException("Internal error: b0462fec-9bde-4fce-aa2a-f5295f66d3c6");
            }
        }
    }
}
