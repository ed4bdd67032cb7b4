/*
 * Lets a class or struct name, through an attribute, a factory that builds a TypeConverter for a
 * given concrete type. The Money variant reads T from the Money<T> it is handed and returns a
 * MoneyTypeConverter for that T.
 */
using System;
using System.ComponentModel;

namespace Rallevex.Utils
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public abstract class TypeConverterFactoryAttribute : Attribute
    {
        public abstract TypeConverter Create(Type type);

        public static bool TryGet(Type type, out TypeConverterFactoryAttribute result)
        {
            result = ReflectionUtil.GetAttribute<TypeConverterFactoryAttribute>(type);
            return result != null;
        }
    }
        
    internal sealed class MoneyTypeConverterFactoryAttribute : TypeConverterFactoryAttribute
    {
        public override TypeConverter Create(Type type)
        {
            // GetIDType expects a Money<T> type; for any other type it yields a null ID type.
            return new MoneyTypeConverter(Money.GetIDType(type));
        }
    }
}
