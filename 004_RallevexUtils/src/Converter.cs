/*
 * Gathers static conversion helpers: byte counts to short size strings, bytes to and from hex,
 * dates to SQL and display text, decimals to Chinese uppercase money text, Chinese characters to a
 * lowercase pinyin letter, enum names to values, and values to other .NET types. The money path
 * feeds the digits from ToPositionNums into Decimal2CNum with one of two unit tables, and the USD
 * variant rewrites that text afterwards. The pinyin path loads an embedded packed table once, on
 * first use, and then reads one 5-bit entry per character through Get.
 */
using System.Globalization;
using System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Linq;
using System.IO;
using System.ComponentModel;
using ComponentModel = System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.Utils
{
	public static class Converter
	{
		public const string CRLF = "\r\n";
		public const string LFCR = "\n\r";


		/// <summary>
		/// Appended once for a whole run of skipped zero digits, just before the next nonzero
		/// digit.
		/// </summary>
		private const char ZERO = '零';

		#region 空白文字, C#文本等转换

		/// <summary>
		/// 一断连续空白的字符, 不包涵换行
		/// </summary>
		public static readonly char[] LWSP = new char[] { ' ', '\t' };

		/// <summary>
		/// Indexed directly by a decimal digit from 0 to 9.
		/// </summary>
		private static readonly char[] BigChineseNum = new char[] { '零', '壹', '贰', '叁', '肆', '伍', '陆', '柒', '捌', '玖' };
		/// <summary>
		/// Entry i is the unit for the digit at position i, counted from the cents digit: 0 is fen,
		/// 1 is jiao, 2 is yuan, and 6, 10 and 14 close the wan, yi and zhao groups. With 18
		/// entries, a value with more than 18 digits, cents included, has no unit.
		/// </summary>
		private static readonly string[] RMBUnit = new string[] { "分", "角", "元", /* */
																															"拾", "佰", "仟", "万", /* */
																															"拾", "佰", "仟", "亿", /* */										
																															"拾", "佰", "仟", "兆", /* */
																															"拾", "佰", "仟"
		};
		/// <summary>
		/// Uses the same positions as RMBUnit, but position 0 is US cents, position 1 is tens of
		/// cents and position 2 is dollars.
		/// </summary>
		private static readonly string[] USDUnit = new string[] { "美分", "拾", "美元", /* */
																															"拾", "佰", "仟", "万", /* */
																															"拾", "佰", "仟", "亿", /* */										
																															"拾", "佰", "仟", "兆", /* */
																															"拾", "佰", "仟"
		};
		#endregion

		#region ToVolumnString

		/// <summary>
		/// 将文件尺寸, 转换为人类可读的移动硬盘式描述, 如100K, 1M <para/>
		/// 采用标准的移动硬盘大小格式标准, KB = 1024 bytes
		/// Windows采用了这种方式计算, 但是柜子还是采用千进格式
		/// </summary>
		/// <returns>返回简单的大小格式</returns>
		public static string ToVolumnString(long size)
		{
			// Works on the magnitude and adds the minus sign back at the end. For example, -1536
			// becomes 1536, then "1.5k", then "-1.5k".
			long lSize;
			if (size < 0) lSize = -size;
			else lSize = size;
			string s;
			if (lSize < 1024) s = lSize + "b";
			else if (lSize < 1024 * 1024) s = doVolumnFormat(lSize, 1024, 'k');
			else if (lSize < 1024 * 1024 * 1024) s = doVolumnFormat(lSize, 1024 * 1024, 'M');
			else if (lSize < (long)1024 * 1024 * 1024 * 1024) s = doVolumnFormat(lSize, (long)1024 * 1024 * 1024, 'G');
			else s = doVolumnFormat(lSize, (long)1024 * 1024 * 1024 * 1024, 'T');
			if (size < 0) s = "-" + s;
			return s;
		}
		private static string doVolumnFormat(long size, long divder, char unit)
		{
			// Float division formatted with "0.##" keeps at most two decimals and drops trailing
			// zeros, so 1048576 becomes "1M" rather than "1.00M".
			return ((float)size / divder).ToString("0.##") + unit;
		}
		#endregion

		public static string BytesToHexString(byte[] value)
		{
			Debug.Assert(value != null);
			return BytesToHexString(value, "0x");
		}
		public static string BytesToHexString(byte[] value, string prefix)
		{
			Debug.Assert(value != null);
			Debug.Assert(prefix != null);
			// The capacity is exact: the prefix plus two characters per byte. For example, {0x0A,
			// 0xFF} gives "0x0AFF".
			var sb = new StringBuilder(prefix, prefix.Length + value.Length * 2);
			foreach (byte b in value) sb.Append(b.ToString("X2"));
			return sb.ToString();
		}

		public static byte[] HexStringToByteArray(string str)
		{
			// Each pair of characters becomes one byte, so an odd length cannot be split and is
			// rejected. A pair that is not valid hexadecimal makes Convert.ToByte throw.
			if (str.Length % 2 != 0)
			{
				throw new FormatException("str is not a hex string");
			}
			var buf = new byte[str.Length / 2];
			for (int i = 0; i < str.Length; i += 2)
			{
				buf[i / 2] = Convert.ToByte(str.Substring(i, 2), 16);
			}
			return buf;
		}


		#region ToSqlDateTimeConstant

		/// <summary>
		/// 将一个时间转化为SQL常熟
		/// </summary>
		public static string ToSqlDateTimeConstant(DateTime value)
		{
			// The backslashes make the quote marks, space and colons literal, so the result is one
			// quoted string in yyyyMMdd HH:mm:ss form.
			return value.ToString("\\'yyyyMMdd\\ HH\\:mm\\:ss\\'");
		}
		#endregion


		/// <summary>
		/// 标准显示的时间
		/// </summary>
		public static string CommonDateTimeToString(this DateTime val)
		{
			// Drops the time when it is exactly midnight and drops the seconds when they are zero.
			// Milliseconds are never shown and do not affect which form is chosen.
			if (val.TimeOfDay == TimeSpan.Zero) return val.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
			else if (val.Second == 0) return val.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
			else return val.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}
		/// <summary>
		/// 将一个List转化为CommaList
		/// </summary>
		[Obsolete("Use Sting.Join")]
		public static string ToCommaList(IEnumerable value, string commaStr)
		{
			// OfType<object> skips null elements, so nulls leave no empty slot between separators.
			return string.Join(commaStr, value.OfType<object>());
		}
		/// <summary>
		/// 将一个List转化为CommaList
		/// </summary>
		[Obsolete("Use Sting.Join() and Linq")]
		public static string ToCommaList<T>(IEnumerable<T> list, String sep, Func<T, string> func)
		{
			var builder = new StringBuilder();
			AppendCommaList(builder, list, sep, func);
			return builder.ToString();
		}
		/// <summary>
		/// The separator goes only between items, so an empty sequence appends nothing and a single
		/// item appends no separator.
		/// </summary>
		public static void AppendCommaList<T>(StringBuilder sb, IEnumerable<T> list, String sep, Func<T, string> func)
		{
			bool isFirst = true;
			foreach (T obj in list)
			{
				if (isFirst) isFirst = false;
				else sb.Append(sep);
				sb.Append(func(obj));
			}
		}
		/// <summary>
		/// 将一个Decimal转换为大写人民币表示
		/// </summary>
		public static string Decimal2CNum(decimal value)
		{
			return Decimal2CNum(value, RMBUnit);
		}

		private static char LastChar(string s)
		{
			return s[s.Length - 1];
		}

		/// <summary>
		/// Walks the digits from most significant to least significant. Zero digits after the first
		/// output are counted instead of written. A unit is still written at the yuan position, or
		/// at a wan, yi or zhao position when fewer than three zeros were skipped, which keeps the
		/// unit out when its whole four-digit group is zero. For example, 100000.00 gives 壹拾, then
		/// 万 at position 6, then 元 at position 2, then 整: 壹拾万元整.
		/// </summary>
		private static string Decimal2CNum(decimal value, string[] numUnits)
		{
			bool isNegitive = value < 0;
			IList<int> rev = ToPositionNums(value);
			StringBuilder result = new StringBuilder();
			int zeroLen = 0; // 记录中间的0, 以便抹掉或显示
			for (int i = rev.Count - 1; i >= 0; i--)
			{
				// For zero the first digit is still written, because result is empty at that
				// point. So 0 gives 零元, then 整.
				if (rev[i] == 0 && result.Length > 0)
				{
					if ((i == 2) || (zeroLen < 3 && (i + 2) % 4 == 0))
					{ // 目前被抹掉的数中含有单位, 现在又显得数最后一位, 要插入单位
						result.Append(numUnits[i]);
						zeroLen = 0;
					}
					else
					{
						zeroLen++;
					}
					continue;
				}
				if (zeroLen > 0)
				{
					result.Append(ZERO);
					zeroLen = 0;
				}
				result.Append(BigChineseNum[rev[i]]);
				result.Append(numUnits[i]);
			}
			// Only an amount with a nonzero last cents digit ends in the cents unit. Every other
			// amount gets 整: 1.50 gives 壹元伍角整, and 1005 gives 壹仟零伍元整.
			if (result[result.Length - 1] != LastChar(numUnits[0]))
			{
				result.Append('整');
			}
			if (isNegitive)
			{
				result.Insert(0, '负');
			}
			return result.ToString();
		}


		/// <summary>
		/// Rounds the magnitude to cents, away from zero, then scales it to a whole number of
		/// cents. The digits are returned least significant first and padded to at least three, so
		/// the fen, jiao and yuan positions always exist. For example, 12.345 becomes 12.35, then
		/// 1235, then [5,3,2,1]. A value too large for long makes the cast throw OverflowException.
		/// </summary>
		private static IList<int> ToPositionNums(decimal value)
		{
			value = Math.Abs(value);
			value = Decimal.Round(value, 2, MidpointRounding.AwayFromZero);
			var lv = (long)(value * 100);
			IList<int> rev = new List<int>(12);
			while (lv != 0)
			{
				long v;
				lv = Math.DivRem(lv, 10, out v);
				rev.Add((int)v);
			}
			while (rev.Count < 3)
			{
				rev.Add(0);
			}
			return rev;
		}
		/// <summary>
		/// 将一个Decimal转换为大写美元格式
		/// </summary>
		public static string Decimal2CNum4USD(Decimal value)
		{
			// Builds the text with USDUnit and then adjusts it. For 1.50, 壹美元伍拾整 becomes 壹美元伍拾美分.
			// For 1.05, 壹美元零伍美分 loses the 零 after the dollar unit.
			string result = Decimal2CNum(value, USDUnit);
			if (result.EndsWith("拾整"))
			{
				result = result.Replace("整", "美分");
			}
			if (result.Contains("元零"))
			{
				result = result.Replace("元零", "元");
			}
			return result;
		}



		/// <summary>
		/// Filled once by GetPinYinDict. If several threads make the first call together,
		/// LazyInitializer may load the table more than once but stores only one result.
		/// </summary>
		private static byte[] mPinYinDict;
		private static byte[] GetPinYinDict()
		{
			return LazyInitializer.EnsureInitialized(ref mPinYinDict, LoadPinyinDict);
		}

		/// <summary>
		/// Reads the whole embedded resource into an array the size of the stream.
		/// </summary>
		private static byte[] LoadPinyinDict()
		{
			using (Stream s = ResourcesUtil.GetResourceStream("Rallevex.Utils.pinyin"))
			{
				byte[] buff = new byte[s.Length];
				s.Read(buff, 0, buff.Length);
				return buff;
			}
		}


		//字典是按顺序存储的，最前面的8个用5个字节存储，
		//分别是：0 32 64 96 128 160 192 224
		//abcd efgh
		//将这个字节解析为5位处理
		//对于每byte, 0_L, 1_H, 2_L, 3_H, 4_L, 5_H, 6_L, 7_H
		//           8_L, 9_H, a_L, b_H, c_L, d_H, e_L, f_H
		//           hhggfffe edddcccb baaa9999 88877766 66555444 43333222 22111000
		//   76543210 76543210 76543210 76543210 76543210 76543210 76543210 76543210
		private static int Get(byte[] list, ushort index)
		{
			// Each group of 8 entries takes 5 bytes, so the group's byte offset is index/8*5 minus
			// a fixed base. An index whose offset falls outside the array throws
			// IndexOutOfRangeException. Each case then gathers one 5-bit value, 0 to 31. For
			// example, index%8 == 1 takes the top 3 bits of byte i as the low bits and the low 2
			// bits of byte i+1 as the high bits.
			var i = index / 8 * 5 - 0x30C0; //起始地址 
			switch (index % 8)
			{
				case 0:
					return list[i] & 0x1F;
				case 1:
					return ((list[i] & 0xE0) >> 5) | ((list[i + 1] & 0x03) << 3);
				case 2:
					return ((list[i + 1] & 0x7C) >> 2);
				case 3:
					return ((list[i + 1] & 0x80) >> 7) | ((list[i + 2] & 0x0F) << 1);
				case 4:
					return ((list[i + 2] & 0xF0) >> 4) | ((list[i + 3] & 0x01) << 4);
				case 5:
					return ((list[i + 3] & 0x3E) >> 1);
				case 6:
					return ((list[i + 3] & 0xC0) >> 6) | ((list[i + 4] & 0x07) << 2);
				case 7:
					return ((list[i + 4] & 0xF8) >> 3);
			}
			return 0;
		}
		/// <summary>
		/// 取得一个字符的拼音（小写）
		/// </summary>
		private static char GetPinYin(char ch)
		{
			try
			{
				// The 5-bit entry is added to 'a' to get a lowercase letter. A character outside
				// the table's range becomes a space instead.
				return (char)(Get(GetPinYinDict(), ch) + 'a');
			}
			catch (IndexOutOfRangeException)
			{
				return ' ';
			}
		}
		/// <summary>
		/// 取得一个字符串的拼音
		/// </summary>
		public static string GetPinYin(string value)
		{
			var result = new StringBuilder(value.Length);
			foreach (char ch in value)
			{
				// Characters from space through 127 are copied unchanged, and every other
				// character, control characters below space included, is looked up in the table.
				if (ch >= ' ' && ch <= 127)
					result.Append(ch);
				else
					result.Append(GetPinYin(ch));
			}
			return result.ToString();
		}
		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
		public static Dictionary<string, TEnumType> FillEnumNameHash<TEnumType>()
		{
			return FillEnumNameHash<TEnumType>(false);
		}
		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
		public static Dictionary<string, TEnumType> FillEnumNameHash<TEnumType>(bool ignoreCase)
		{
			PCheck.IsNull(Attribute.GetCustomAttribute(typeof(TEnumType), typeof(FlagsAttribute)), "FillEnumNameHash不能工作对带有Flag属性的Enum类型" + typeof(TEnumType).Name + "上");

			var names = Enum.GetNames(typeof(TEnumType));
			// Add throws on a duplicate key, so with ignoreCase true an enum whose member names
			// differ only in letter case cannot be loaded.
			var hash = new Dictionary<string, TEnumType>(names.Length, CreateComparer(ignoreCase));
			foreach (string name in names) hash.Add(name, (TEnumType)Enum.Parse(typeof(TEnumType), name));
			return hash;
		}
		private static StringComparer CreateComparer(bool ignoreCase)
		{
			if (ignoreCase) return StringComparer.OrdinalIgnoreCase;
			else return StringComparer.Ordinal;
		}

		/// <summary>
		/// 得到当前进程的路径, 通过这个路径可以定位到数据目录
		/// </summary>
		public static string GetExePath()
		{
			// Takes the main module's directory with a trailing separator. When it ends in
			// bin\debug\ or bin\release\ (any case, backslashes only), it is cut back to the
			// folder above bin, so a folder such as proj\bin\Debug\ yields proj\.
			string exePath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + Path.DirectorySeparatorChar;
			//debug状态下として定位プロジェクトのパス, 释放到bin\debug
			if (exePath.EndsWith(@"bin\debug\", StringComparison.OrdinalIgnoreCase))
				exePath = exePath.Substring(0, exePath.LastIndexOf(@"bin\debug\", StringComparison.OrdinalIgnoreCase));
			else if (exePath.EndsWith(@"bin\release\", StringComparison.OrdinalIgnoreCase))
				exePath = exePath.Substring(0, exePath.LastIndexOf(@"bin\release\", StringComparison.OrdinalIgnoreCase));
			return exePath;
		}
		/// <summary>
		/// 获取一个类型转换器
		/// </summary>
		public static TypeConverter GetConverter(Type type)
		{
			// Looks for a converter in this order: a factory attribute on the type itself, then
			// one on the underlying type of a Nullable, wrapped in NullableTypeConverter, and
			// finally TypeDescriptor.GetConverter.
			TypeConverterFactoryAttribute fa;
			if (TypeConverterFactoryAttribute.TryGet(type, out fa))
			{
				return fa.Create(type);
			}
			else
			{
				if (type.IsNullableType())
				{
					Type ut = type.GetGenericArguments()[0];
					if (TypeConverterFactoryAttribute.TryGet(ut, out fa))
					{
						return new NullableTypeConverter(fa.Create(ut));
					}
				}
				return ComponentModel.TypeDescriptor.GetConverter(type);
			}
		}

		public static T CreateIfNull<T>(ref T obj) where T : new()
		{
			// For a reference type default(T) is null, so the creator builds a new instance
			// through the parameterless constructor. A value-type obj is never null, so it is
			// returned unchanged.
			return CreateIfNull(ref obj, () => default(T) != null ? default(T) : Activator.CreateInstance<T>());
		}
		/// <summary>
		/// Assigns through the ref only when obj is null and returns the stored value, so the
		/// creator runs at most once per call.
		/// </summary>
		public static T CreateIfNull<T>(ref T obj, Func<T> creator)
		{
			if (obj == null)
			{
				obj = creator();
			}
			return obj;
		}

		/// <summary>
		/// Prints the value to the console and returns it unchanged, so it can be placed inside an
		/// expression.
		/// </summary>
		public static T DumpAndReturn<T>(T v)
		{
			Console.WriteLine(v);
			return v;
		}
		public static String DumpType(Object val)
		{
			if (val == null) return "[null]";
			else return val.GetType().FullName;
		}
		/// <summary>
		/// 将val转换位destType类型
		/// </summary>
		public static Object ChangeType(Object val, ITypeDesc destType)
		{
			// Only DotNetTypeDesc targets are accepted; any other ITypeDesc throws
			// RallevexLibException. The .NET type, after UnWrapNullable, is handed to
			// Convert.ChangeType with the invariant culture.
			var typeDesc = destType as DotNetTypeDesc;
			if (typeDesc == null)
			{
				throw new RallevexLibException("不能将'{0}'转换为'{1}'类型", val, destType.FullName);
			}
			var netType = typeDesc.Type.UnWrapNullable();
			return Convert.ChangeType(val, netType, CultureInfo.InvariantCulture);
		}
	} // EoF Class Converter
} // EoF NameSpace
