/*
 * Turns text into LookupValue instances and back for the standard TypeConverter machinery.
 * ConvertFrom tries three forms in order: the empty string, a plain integer, and a "type/index"
 * pair. In the pair, each side may be a number or a name, and names are resolved through
 * LookupValue.Settings. ConvertTo writes the value with LookupValue's "r" format and hands every
 * other target type to the base converter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Rallevex.Utils.Collections;

namespace Rallevex.Utils
{
	internal sealed class LookupValueConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string);
		}
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string s = (string)value;
			// Empty text maps to LookupValue.Empty before any parsing is attempted.
			if (s.Length == 0)
			{
				return LookupValue.Empty;
			}
			int result;
			// Any text that parses as an int takes this route. For example "70000" becomes
			// FromInt32 and never reaches the pair parser.
			if (int.TryParse(s, out result))
			{
				return LookupValue.FromInt32(result);
			}
			return FromRoundTrip(s);
		}
		private static object FromRoundTrip(string s)
		{
			// Splitting into at most two parts keeps everything after the first slash as the
			// index. For example "Color/a/b" yields type "Color" and the index name "a/b".
			string[] split = s.Split(new char[] { '/' }, 2);
			if (split.Length != 2)
			{
				throw new FormatException();
			}
			ushort typeID = ParseTypeID(split[0]);
			// Example: "12/3" gives type 12 and index 3, with no lookups.
			return new LookupValue(typeID, ParseIndex(typeID, split[1]));
		}
		private static ushort ParseIndex(ushort typeID, string name)
		{
			ushort result;
			// A non-numeric index is looked up by name in the type's pairs and gives that pair's Index.
			if (!ushort.TryParse(name, out result))
			{
                // When the name is not found this gives 0 rather than an error.
                return LookupValue.Settings.GetPairs(typeID).Where(x => x.Name == name).Select(x => x.Index).FirstOrDefault();
			}
            else return result;
		}
		private static ushort ParseTypeID(string name)
		{
			ushort result;
			// A numeric type id is used as given. Only non-numeric text is looked up as a logical
			// name, and a name that is not found throws FormatException.
			if (!ushort.TryParse(name, out result))
			{
				result = ParseLogicName(name);
			}
			return result;
		}
		private static ushort ParseLogicName(string name)
		{
            ushort result;
            if (LookupValue.Settings.TryGetTypeID(name, out result))
            {
                return result;
            }
			throw new FormatException();
		}
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string))
			{
				return ((LookupValue)value).ToString("r");
			}
            else
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }
		}
	}
}
