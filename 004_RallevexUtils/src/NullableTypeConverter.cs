/*
 * Wraps another TypeConverter so that the empty string and null stand for each other, while every
 * other value goes to the inner converter.
 */
using System;
using System.ComponentModel;

namespace Rallevex.Utils
{
    sealed class NullableTypeConverter : TypeConverter
    {
        TypeConverter mInner;
        public NullableTypeConverter(TypeConverter inner)
        {
            mInner = inner;
        }
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // The value must be a non-null string: the cast and Length use it directly, and the
            // empty string maps to null.
            if (((string)value).Length == 0)
            {
                return null;
            }
            else
            {
                return mInner.ConvertFrom(context, culture, value);
            }
        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Null becomes the empty string whatever the destination type, so ConvertFrom turns it
            // back into null.
            if (value == null)
            {
                return String.Empty;
            }
            else
            {
                return mInner.ConvertTo(context, culture, value, destinationType);
            }
        }
    }
}
