/*
 * Converts EntityKey values to and from their Int64 text form, so a TypeConverter consumer can
 * round-trip a key through a string. Any other source or target type falls through to the
 * TypeConverter base.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Rallevex.EnterpriseServices
{
    /// <summary>
    /// EntityKey 转换器
    /// </summary>
    /// <remarks>
    /// 转换规则如下：
    /// * EntityKey -> String，返回 EntityKey.ToInt64() 的字符串形式
    /// * String -> EntityKey，按 Int64 解析
    /// </remarks>
    sealed class EntityKeyTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType != typeof(string))
                return base.ConvertTo(context, culture, value, destinationType);

            // The value is cast straight to EntityKey; e.g. a key whose ToInt64() is 42 becomes
            // "42", formatted by the parameterless long.ToString.
            return ((EntityKey)value).ToInt64().ToString();
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string key = value as string;

            if (key == null)
                return base.ConvertFrom(context, culture, value);

            // long.Parse throws on text that is not an Int64, e.g. "12a", or on a value beyond the
            // long range; the culture argument is not used.
            return EntityKey.FromInt64( long.Parse(key) );
        }
    }
}
