/*
 * Static helpers around Money<T>. They hold the process-wide IMoneySettings from which Money<T>
 * reads its per-type precision, and they tell whether a Type or ITypeDesc denotes a Money<T> and
 * extract its T. They also build Money<T> instances by reflection, apply null-aware arithmetic,
 * and format decimals through a scheme keyed by a leading letter. Init must run once before
 * Settings is read. It registers Reset with ResetUtil, so a reset clears the settings and lets
 * Init be called again.
 */
using System;
using System.Reflection;
using Rallevex.Utils.TypeDescs;
using System.Data.SqlTypes;
using System.Diagnostics;

namespace Rallevex.Utils
{
	public static class Money
	{
        public static IMoneySettings Settings
        {
            get
            {
                // The null check goes through PCheck, with a message saying Money has not been
                // initialised yet.
                PCheck.IsNotNull(mSettings, "Money类型尚未初始化");
                return mSettings;
            }
        }

        private static IMoneySettings mSettings;
        public static void Init(IMoneySettings config)
		{
			// A second Init is checked against the stack trace saved by the first, so the message
			// shows where that earlier call came from.
			PCheck.IsNull(mSettings, "Money已经初始化过了. 上次位置：\n" + mLastInitPosition);
            mSettings = config;
			mLastInitPosition = new StackTrace().ToString();
			ResetUtil.Add(Reset);
		}
		private static string mLastInitPosition;

		private static bool doGetIsMoneyType(Type type)
		{
			// Only the open generic definition is compared, so Money<X> matches whatever X is.
			return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Money<>);
		}
		public static bool IsMoneyType(ITypeDesc type)
		{
            // Only DotNetTypeDesc carries a CLR Type, so any other ITypeDesc counts as not a money
            // type.
            DotNetTypeDesc dnt = type as DotNetTypeDesc;
            if (dnt == null)
			{
				return false;
			}
			return IsMoneyType(dnt.Type);
		}
		public static bool IsMoneyType(this Type type)
		{
			// UnWrapNullable lets Money<X>? be recognised as a money type too.
			return doGetIsMoneyType(ReflectionUtil.UnWrapNullable(type));
		}
        public static bool IsMoneyType(this ITypeDesc type, out Type idType)
		{
            DotNetTypeDesc dnt = type as DotNetTypeDesc;
            if (dnt == null)
			{
                idType = null;
				return false;
			}
            return IsMoneyType(dnt.Type, out idType);
		}
		public static bool IsMoneyType(Type type, out Type idType)
		{
			type = ReflectionUtil.UnWrapNullable(type);
			if (doGetIsMoneyType(type))
			{
				// The single generic argument is the ID type, for example X for Money<X>.
				idType = type.GetGenericArguments()[0];
				return true;
			}
            else
            {
                idType = null;
                return false;
            }
		}
		public static object Create(Type idType, decimal val)
		{
			Type t = typeof(Money<>);
			Type t0 = t.MakeGenericType(new Type[] { idType });
			// Binds to the non-public decimal constructor of Money<T>. The new value is therefore
			// rounded to the target type's precision, just as the implicit conversion would round
			// it.
			return Activator.CreateInstance(t0, 
					BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.CreateInstance,
					null, new object[] { val },
					System.Globalization.CultureInfo.InvariantCulture);
		}
		public static Type GetIDType(Type moneyType)
		{
			Type result;
			var b = IsMoneyType(moneyType, out result);
			// Callers must pass a money type, because the out value is null otherwise.
			PCheck.Assert(b);
			return result;
		}

		private static void Reset()
		{
			// Clearing the settings allows Init again. Money<T> types that were already
			// initialised keep the setting they captured earlier.
			mSettings = null;
		}




        public static decimal? Add<U, V>(Money<U>? x, Money<V>? y)
        {
            // A null on either side yields null. Otherwise the IMoney operator is used, so the two
            // ID types may differ, and the result is a plain decimal with no rounding.
            if (!x.HasValue || !y.HasValue) return null;
            else return x.Value + (IMoney)y.Value;
        }

        public static decimal? Subtract<U, V>(Money<U>? x, Money<V>? y)
        {
            if (!x.HasValue || !y.HasValue) return null;
            else return x.Value - (IMoney)y.Value;
        }

        public static decimal? Multiply<U, V>(Money<U>? x, Money<V>? y)
        {
            if (!x.HasValue || !y.HasValue) return null;
            else return x.Value * (IMoney)y.Value;
        }

        public static decimal? Divide<U, V>(Money<U>? x, Money<V>? y)
        {
            if (!x.HasValue || !y.HasValue) return null;
            else return x.Value / (IMoney)y.Value;
        }



        public static decimal ERound(this decimal val, int digits)
        {
            // Example: 2.345 rounded to 2 digits gives 2.35, and -2.345 gives -2.35.
            // Decimal.Round's default to-even rule would give 2.34 instead.
            return decimal.Round(val, digits, MidpointRounding.AwayFromZero);
        }




        public static string EToString(this decimal value, MoneySetting setting)
        {
            return EToString(value, setting, null);
        }
        public static string EToString(this decimal value, MoneySetting setting, string enforceFormat)
        {
            // An explicit format overrides the setting's default. When both are empty, the plain
            // format below is used.
            string format = string.IsNullOrEmpty(enforceFormat) ? setting.DefaultFormat : enforceFormat;
            // Example with precision 2: "0.##" prints 1234.5 as "1234.5" and 3 as "3".
            string normalFormat = "0." + new string('#', setting.Precision);
            // Grouped with fixed decimals: precision 2 prints 1234.5 as "1,234.50" and 0.5 as "0.50".
            string decoratedFormat = "#,0." + new string('0', setting.Precision);

            if (format.Length == 0)
                return value.ToString(normalFormat);

            switch (format[0])
            {
                case 'c':
                    {
                        // "c" alone means two fixed decimals. "c3" rounds away from zero to three
                        // places and pads, so 1.2 prints as "1.200".
                        int fixedPrecision = 2;
                        string numstr = format.Substring(1);
                        if (numstr.Length != 0)
                            fixedPrecision = int.Parse(numstr, System.Globalization.NumberFormatInfo.InvariantInfo);
                        return ERound(value, fixedPrecision).ToString("0." + new string('0', fixedPrecision));
                    }
                case 'C':
                    {
                        return Converter.Decimal2CNum(ERound(value, 2));
                    }
                case 's':
                    return value.ToString(decoratedFormat);
                case 'p':
                    {
                        // 百分数格式. 表示value是比例，乘以100加符号%
                        string percent = (value * 100).ToString();
                        // Trailing zeros are trimmed only when a decimal point is present. For
                        // example 0.5 gives "50.0", then "50.", then "50". For 1 the text is
                        // "100", which must keep its zeros.
                        if (percent.IndexOf('.') != -1)
                            percent = percent.TrimEnd('0').TrimEnd('.');
                        return percent + "%";
                    }
                case 'm':
                    // Uses standard .NET currency formatting with the current culture's symbol and
                    // digits.
                    return value.ToString("c");
                default:
                    // An unknown leading letter is reported through PCheck, and then a
                    // FormatException is thrown.
                    PCheck.Fail("不认识的Format格式: " + format);
                    throw new FormatException("Internal Error: 7D9D7248-2041-44e3-93EA-A77DB1D0785E");
            }
        }
	}
}
