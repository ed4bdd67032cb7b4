/*
 * Turns a field value into display text. Null gives an empty string and dates go through
 * Converter.CommonDateTimeToString. Booleans map to two fixed words, and decimals print in
 * invariant culture without trailing fractional zeros. Anything else uses ToString.
 */
using System;
using System.Globalization;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DataForm
{
    sealed class DefaultDisplayFormater : IDFDisplayFormater
    {
        public static readonly DefaultDisplayFormater Default = new DefaultDisplayFormater();

        private DefaultDisplayFormater()
        {
        }

        public string ToDisplay(object fieldValue)
        {
            if (fieldValue == null)
                return string.Empty;
            if (fieldValue is DateTime?)
                return Converter.CommonDateTimeToString(((DateTime?)fieldValue).Value);
            if(fieldValue is decimal?)
            {
                var str = ((decimal?)fieldValue).Value.ToString(CultureInfo.InvariantCulture);
                // Trims only when a decimal point is present, so 12.500 becomes "12.5", 3.00
                // becomes "3", and 100 keeps its zeros.
                if (str.IndexOf('.') != -1 && str[str.Length - 1] == '0')
                {
                    str = str.TrimEnd('0').TrimEnd('.');
                }
                return str;
            }
            if (fieldValue is bool?)
                return ((bool?)fieldValue).Value ? "是" : "否";            
            return fieldValue.ToString();
        }
    }
}
