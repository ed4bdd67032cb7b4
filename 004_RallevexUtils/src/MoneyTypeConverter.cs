/*
 * Parses text into a Money<T> of a fixed ID type. The string is read as a decimal with the
 * supplied culture and passed to Money.Create, which rounds it to that type's precision.
 */
using System;
using System.ComponentModel;

namespace Rallevex.Utils
{
    internal sealed class MoneyTypeConverter : TypeConverter
    {
        private readonly Type mIDType;
        public MoneyTypeConverter(Type idType)
        {
            mIDType = idType;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            string str = (string)value;

            // Text that is not a valid decimal makes decimal.Parse throw FormatException.
            return Money.Create(mIDType, decimal.Parse(str, culture));
        }
    }
}
