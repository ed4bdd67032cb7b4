/*
 * A decimal wrapper in which the type argument T selects a precision and a default format from
 * Money.Settings. Every constructed value is rounded away from zero to that precision. The static
 * constructor reads the setting once per closed type, so Money.Init must run before any Money<T>
 * is first touched. The arithmetic operators return raw decimals, so a result is rounded again
 * only when it is converted back into a Money<T>. Equality, ordering, formatting and IConvertible
 * all work on the stored decimal, and the IMoney overloads let values with different T be mixed.
 */
using System;
using System.Data.SqlTypes;

namespace Rallevex.Utils
{
	/// <summary>
	/// The factory attribute gives each closed Money&lt;T&gt; a MoneyTypeConverter bound to its own
	/// T.
	/// </summary>
	[Serializable]
	[MoneyTypeConverterFactory]
	public struct Money<T> : IMoney, IComparable, IComparable<Money<T>>, IFormattable, IConvertible
	{
		/// <summary>
		/// Captured once per T by the static constructor and never refreshed. A later Reset
		/// followed by Init therefore does not change it for a type already in use.
		/// </summary>
		private static readonly MoneySetting mSetting;
		/// <summary>
		/// Set only by the private constructor, so it holds a value rounded to mSetting.Precision;
		/// default(Money&lt;T&gt;) holds zero.
		/// </summary>
		private readonly decimal mVal;
		private Money(decimal val)
		{
			// Example with precision 2: 1.005 becomes 1.01, and -1.005 becomes -1.01.
			mVal = Money.ERound(val, mSetting.Precision);
		}
		static Money()
		{
            // If this read fails because Money.Init has not run, the static constructor fails, and
            // the runtime then refuses this closed type for the rest of the process.
            mSetting = Money.Settings.GetSetting(typeof(T));
		}

		public static implicit operator Money<T>(decimal val)
		{
			var result = new Money<T>(val);
			// Logs the input, the precision and the rounded result to the "Money" trace channel.
			TraceLog.NewLineRaw("Money", "decimal {0} to Money with Precision {1}: {2}",
				val, mSetting.Precision, result);
			return result;
		}
		public static implicit operator Money<T>(int val)
		{
			// The int is widened to decimal and goes through the same rounding constructor. A
			// whole number passes through unchanged for any non-negative precision.
			return new Money<T>(val);
		}
		public static implicit operator Money<T>(long val)
		{
			return new Money<T>(val);
		}

		public static explicit operator decimal(Money<T> val)
		{
			TraceLog.NewLineRaw("Money", "Money to decimal: {0}", val);
			// Returns the stored, already rounded value; nothing is rounded on the way out.
			return val.mVal;
		}
        
        Type IMoney.IDType
        {
            // Exposes T, so code holding only an IMoney can tell which money type it has.
            get { return typeof(T); }
        }
		
		public override bool Equals(object obj)
		{
			IMoney money;
			// Any IMoney matches whatever its T is, so Money<A> with value 1.5 equals Money<B>
			// with value 1.5.
			if (ReflectionUtil.TryCastType(obj, out money))
			{
				TraceLog.NewLineRaw("Money", "Money {0} Equals to IMoney {1}: {2}",
					this, money, mVal == money.Value);
				return (money.Value == mVal);
			}
			return false;
		}
		public static Money<T> operator -(Money<T> val)
		{
			// Negation builds a new value through the constructor. Re-rounding at the same
			// precision keeps the magnitude.
			return new Money<T>(-val.Value);
		}
		public static Money<T> operator +(Money<T> val)
		{
			return val;
		}
		public static bool operator ==(Money<T> val1, Money<T> val2)
		{
			TraceLog.NewLineRaw("Money", "Money==Money {0} {1}: {2}",
				val1, val2, val1.mVal == val2.mVal);
			// Compares only the stored decimals, and decimal equality ignores scale, so 1.10
			// equals 1.1.
			return (val1.mVal == val2.mVal);
		}
		public static bool operator !=(Money<T> val1, Money<T> val2)
		{
			TraceLog.NewLineRaw("Money", "Money!=Money {0} {1}: {2}",
				val1, val2, val1.mVal != val2.mVal);
			return (val1.mVal != val2.mVal);
		}
		public static bool operator ==(Money<T> val1, IMoney val2)
		{
			TraceLog.NewLineRaw("Money", "Money==IMoney {0} {1}: {2}",
				val1, val2, (val1.mVal == val2.Value));
			// Compares against the IMoney's Value, so a right-hand side of any T is accepted.
			return (val1.mVal == val2.Value);
		}
		public static bool operator !=(Money<T> val1, IMoney val2)
		{
			TraceLog.NewLineRaw("Money", "Money!=IMoney {0} {1}: {2}",
				val1, val2, (val1.mVal != val2.Value));
			return (val1.mVal != val2.Value);
		}
		public static bool operator ==(decimal val1, Money<T> val2)
		{
			TraceLog.NewLineRaw("Money", "decimal==Money {0} {1}: {2}",
				val1, val2, (val1 == val2.mVal));
			return (val1 == val2.mVal);
		}
		public static bool operator !=(decimal val1, Money<T> val2)
		{
			TraceLog.NewLineRaw("Money", "decimal!=Money {0} {1}: {2}",
				val1, val2, (val1 != val2.mVal));
			return (val1 != val2.mVal);
		}
		public static bool operator ==(Money<T> val1, decimal val2)
		{
			TraceLog.NewLineRaw("Money", "Money==decimal {0} {1}: {2}",
				val1, val2, (val1.mVal == val2));
			return (val1.mVal == val2);
		}
		public static bool operator !=(Money<T> val1, decimal val2)
		{
			TraceLog.NewLineRaw("Money", "Money!=decimal {0} {1}: {2}",
				val1, val2, (val1.mVal != val2));
			return (val1.Value != val2);
		}
		public static bool operator !=(Money<T> val1, int val2)
		{
			// The int overloads skip tracing and compare after widening the int to decimal.
			return (val1.Value != val2);
		}
		public static bool operator !=(int val1, Money<T> val2)
		{
			return (val1 != val2.Value);
		}
		public static bool operator ==(Money<T> x, int y)
		{
			return x.Value == y;
		}
		public static bool operator ==(int x, Money<T> y)
		{
			return x == y.Value;
		}
		public static decimal operator +(Money<T> val1, Money<T> val2)
		{
			TraceLog.NewLineRaw("Money", "Money+Money {0} {1}", val1, val2);
			// The sum is a raw decimal. Assigning it back to a Money<T> rounds it again.
			return val1.mVal + val2.mVal;
		}
		public static decimal operator +(Money<T> val1, IMoney val2)
		{
			TraceLog.NewLineRaw("Money", "Money+IMoney {0} {1}", val1, val2);
			return val1.mVal + val2.Value;
		}
		public static decimal operator +(Money<T> val1, decimal val2)
		{
			TraceLog.NewLineRaw("Money", "Money+decimal {0} {1}", val1, val2);
			return val1.mVal + val2;
		}
		public static decimal operator +(decimal val1, Money<T> val2)
		{
			TraceLog.NewLineRaw("Money", "decimal+Money {0} {1}", val1, val2);
			return val1 + val2.mVal;
		}
		public static decimal operator +(Money<T> x, int y)
		{
			return x.Value + y;
		}
		public static decimal operator +(int x, Money<T> y)
		{
			return x + y.Value;
		}
		public static decimal operator -(Money<T> val1, IMoney val2)
		{
			TraceLog.NewLineRaw("Money", "Money-IMoney {0} {1}", val1, val2);
			return val1.mVal - val2.Value;
		}
		public static decimal operator -(Money<T> val1, Money<T> val2)
		{
			TraceLog.NewLineRaw("Money", "Money-Money {0} {1}", val1, val2);
			return val1.mVal - val2.mVal;
		}
		public static decimal operator -(decimal val1, Money<T> val2)
		{
			TraceLog.NewLineRaw("Money", "decimal-Money {0} {1}", val1, val2.mVal);
			return val1 - val2.mVal;
		}
		public static decimal operator -(Money<T> val1, decimal val2)
		{
			TraceLog.NewLineRaw("Money", "Money-decimal {0} {1}", val1, val2);
			return val1.mVal - val2;
		}
		public static decimal operator -(Money<T> x, int y)
		{
			return x.Value - y;
		}
		public static decimal operator -(int x, Money<T> y)
		{
			return x - y.Value;
		}
		public static decimal operator *(Money<T> val1, Money<T> val2)
		{
			TraceLog.NewLineRaw("Money", "Money*Money {0} {1}", val1, val2);
			// A product is not rounded. For example 1.25 * 1.25 = 1.5625, which a precision-2
			// Money<T> would store as 1.56.
			return val1.mVal * val2.mVal;
		}
		public static decimal operator *(decimal val1, Money<T> val2)
		{
			TraceLog.NewLineRaw("Money", "decimal*Money {0} {1}", val1, val2);
			return val1 * val2.mVal;
		}
		public static decimal operator *(Money<T> val1, decimal val2)
		{
			TraceLog.NewLineRaw("Money", "Money*decimal {0} {1}", val1, val2);
			return val1.mVal * val2;
		}
		public static decimal operator *(Money<T> val1, IMoney val2)
		{
			TraceLog.NewLineRaw("Money", "Money*IMoney {0} {1}", val1, val2);
			return val1.mVal * val2.Value;
		}
		public static decimal operator *(Money<T> x, int y)
		{
			return x.Value * y;
		}
		public static decimal operator *(int x, Money<T> y)
		{
			return x * y.Value;
		}
		public static decimal operator /(Money<T> val1, Money<T> val2)
		{
			TraceLog.NewLineRaw("Money", "Money/Money {0} {1}", val1, val2);
			// Follows decimal division, so a zero divisor throws DivideByZeroException. For
			// example 1.00 / 3 keeps every digit decimal allows until it is converted back.
			return val1.mVal / val2.mVal;
		}
		public static decimal operator /(decimal val1, Money<T> val2)
		{
			TraceLog.NewLineRaw("Money", "decimal/Money {0} {1}", val1, val2);
			return val1 / val2.mVal;
		}
		public static decimal operator /(Money<T> val1, decimal val2)
        {
            TraceLog.NewLineRaw("Money", "Money/decimal {0} {1}", val1, val2);
			return val1.mVal / val2;
		}
		public static decimal operator /(Money<T> val1, IMoney val2)
		{
			TraceLog.NewLineRaw("Money", "Money/IMoney {0} {1}", val1, val2);
			return val1.mVal / val2.Value;
		}
        public static decimal operator /(Money<T> val1, int val2)
        {
            return val1.mVal / val2;
        }
        public static decimal operator /(int val1, Money<T> val2)
        {
            return val1 / val2.Value;
        }
        public static bool operator > (Money<T> val1, Money<T> val2)
		{
			TraceLog.NewLineRaw("Money", "Money > Money {0} {1}", val1, val2);
			// Ordering compares only the stored decimals; T plays no part in the IMoney overloads.
			return val1.mVal > val2.mVal;
		}
		public static bool operator > (Money<T> val1, IMoney val2)
		{
			TraceLog.NewLineRaw("Money", "Money > IMoney {0} {1}", val1, val2);
			return val1.mVal > val2.Value;
		}
		public static bool operator > (Money<T> val1, decimal val2)
		{
			TraceLog.NewLineRaw("Money", "Money > decimal {0} {1}", val1, val2);
			return val1.mVal > val2;
		}
		public static bool operator > (decimal val1, Money<T> val2)
		{
			TraceLog.NewLineRaw("Money", "decimal > Money {0} {1}", val1, val2);
			return val1 > val2.Value;
		}
		public static bool operator > (Money<T> x, int y)
		{
			return x.Value > y;
		}
		public static bool operator > (int x, Money<T> y)
		{
			return x > y.Value;
		}
		public static bool operator >= (Money<T> val1, Money<T> val2)
		{
			TraceLog.NewLineRaw("Money", "Money >= Money {0} {1}", val1, val2);
			return val1.mVal >= val2.mVal;
		}
		public static bool operator >= (Money<T> val1, IMoney val2)
		{
			TraceLog.NewLineRaw("Money", "Money >= IMoney {0} {1}", val1, val2);
			return val1.mVal >= val2.Value;
		}
		public static bool operator >= (Money<T> val1, decimal val2)
		{
			TraceLog.NewLineRaw("Money", "Money >= decimal {0} {1}", val1, val2);
			return val1.mVal >= val2;
		}
		public static bool operator >= (decimal val1, Money<T> val2)
		{
			TraceLog.NewLineRaw("Money", "decimal >= Money {0} {1}", val1, val2);
			return val1 >= val2.mVal;
		}
		public static bool operator >= (Money<T> x, int y)
		{
			return x.Value >= y;
		}
		public static bool operator >= (int x, Money<T> y)
		{
			return x >= y.Value;
		}
		public static bool operator < (Money<T> val1, Money<T> val2)
		{
			TraceLog.NewLineRaw("Money", "Money < Money {0} {1}", val1, val2);
			return val1.mVal < val2.mVal;
		}
		public static bool operator < (Money<T> val1, IMoney val2)
		{
			TraceLog.NewLineRaw("Money", "Money < IMoney {0} {1}", val1, val2);
			return val1.mVal < val2.Value;
		}
		public static bool operator < (Money<T> val1, decimal val2)
		{
			TraceLog.NewLineRaw("Money", "Money < decimal {0} {1}", val1, val2);
			return val1.mVal < val2;
		}
		public static bool operator < (decimal val1, Money<T> val2)
		{
			TraceLog.NewLineRaw("Money", "decimal < Money {0} {1}", val1, val2);
			return val1 < val2.mVal;
		}
		public static bool operator < (Money<T> x, int y)
		{
			return x.Value < y;
		}
		public static bool operator < (int x, Money<T> y)
		{
			return x < y.Value;
		}
		public static bool operator <= (Money<T> val1, Money<T> val2)
		{
			TraceLog.NewLineRaw("Money", "Money <= Money {0} {1}", val1, val2);
			return val1.mVal <= val2.mVal;
		}
		public static bool operator <= (Money<T> val1, IMoney val2)
		{
			TraceLog.NewLineRaw("Money", "Money <= IMoney {0} {1}", val1, val2);
			return val1.mVal <= val2.Value;
		}
		public static bool operator <= (Money<T> val1, decimal val2)
		{
			TraceLog.NewLineRaw("Money", "Money <= decimal {0} {1}", val1, val2);
			return val1.mVal <= val2;
		}
		public static bool operator <= (decimal val1, Money<T> val2)
		{
			TraceLog.NewLineRaw("Money", "decimal <= Money {0} {1}", val1, val2);
			return val1 <= val2.mVal;
		}
		public static bool operator <= (Money<T> x, int y)
		{
			return x.Value <= y;
		}
		public static bool operator <= (int x, Money<T> y)
		{
			return x <= y.Value;
		}

		/// <summary>
		/// 取出内部保存的数值
		/// </summary>
		public decimal Value
		{
			get { return mVal; }
		}
		
		public override string ToString()
		{
			// With an empty format, EToString falls back first to the setting's DefaultFormat and
			// then to the plain precision-based pattern.
			return ToString(string.Empty);
		}
		
		public override int GetHashCode()
		{
			// Hashes the decimal alone, which matches Equals ignoring T.
			return mVal.GetHashCode();
		}

		int IComparable.CompareTo(object obj)
		{
            // A value that does not implement IMoney is reported through PCheck and then rejected
            // with ArgumentNullException.
            IMoney right = obj as IMoney;
            PCheck.IsNotNull(right, "Money<T>.CompareTo不用和'{0}'类型进行比较", obj.GetType().Name);
			if( (object)right == null ) throw new ArgumentNullException("obj");
			// Compares by value, so money values of different T can be ordered against each other.
			return mVal.CompareTo(right.Value);
		}
		public int CompareTo(Money<T> other)
		{
			return this.mVal.CompareTo(other.mVal);
		}
		public bool Equals(Money<T> other)
		{
			TraceLog.NewLineRaw("Money", "Money {0} Equals to Money {1}: {2}",
				mVal, other, mVal == other.mVal);
			return mVal == other.mVal;
		}
		public string ToString(string format)
		{
			return Money.EToString(mVal, mSetting, format);
		}
		public string ToString(string format, IFormatProvider formatProvider)
		{
			// The provider is ignored, and formatting depends only on the format string and the
			// setting.
			return ToString(format);
		}

		TypeCode IConvertible.GetTypeCode()
		{
			// Reports Object rather than Decimal, even though the payload is a decimal.
			return TypeCode.Object;
		}
        private IConvertible mConvertible
        {
            // Boxes the stored decimal so the conversions below can forward to decimal's own
            // IConvertible.
            get { return mVal; }
        }
		bool IConvertible.ToBoolean(IFormatProvider provider)
		{ return mConvertible.ToBoolean(provider); }
		byte IConvertible.ToByte(IFormatProvider provider)
		{ return ((IConvertible)Money.ERound(mVal, 0)).ToByte(provider); }
		char IConvertible.ToChar(IFormatProvider provider)
		{ return mConvertible.ToChar(provider); }
		DateTime IConvertible.ToDateTime(IFormatProvider provider)
		{ return mConvertible.ToDateTime(provider); }
		decimal IConvertible.ToDecimal(IFormatProvider provider)
		{ return mConvertible.ToDecimal(provider); }
		double IConvertible.ToDouble(IFormatProvider provider)
		{ return mConvertible.ToDouble( provider ); }
        private IConvertible RoundToInt() 
        {
            // Example: 2.5 gives 3 and -2.5 gives -3. A value outside the target range still fails
            // in the narrowing call that follows.
            return (IConvertible)Money.ERound(mVal, 0);
        }
		short IConvertible.ToInt16(IFormatProvider provider)
		{ return RoundToInt().ToInt16(provider); }
		int IConvertible.ToInt32(IFormatProvider provider)
		{ return RoundToInt().ToInt32(provider); }
		long IConvertible.ToInt64(IFormatProvider provider)
		{ return RoundToInt().ToInt64(provider); }
		sbyte IConvertible.ToSByte(IFormatProvider provider)
		{ return RoundToInt().ToSByte(provider); }
		float IConvertible.ToSingle(IFormatProvider provider)
		{ return mConvertible.ToSingle(provider); }
		string IConvertible.ToString(IFormatProvider provider)
		{ return mConvertible.ToString(provider); }
		object IConvertible.ToType(Type conversionType, IFormatProvider provider)
		{
			Type idType;
			if( !Money.IsMoneyType(conversionType, out idType) )
				throw new NotImplementedException(string.Format("Money类型没有实现到类型'{0}'的转换", conversionType.Name));
			if (idType == typeof(T)) 
               return this;
            // For a different T, the new value is rounded to that type's precision. For example
            // 1.2345 at precision 4 becomes 1.23 at precision 2.
            return Money.Create(idType, Value);
		}
		ushort IConvertible.ToUInt16(IFormatProvider provider)
		{ return RoundToInt().ToUInt16(provider); }
		uint IConvertible.ToUInt32(IFormatProvider provider)
		{ return RoundToInt().ToUInt32(provider); }
		ulong IConvertible.ToUInt64(IFormatProvider provider)
		{ return RoundToInt().ToUInt64(provider); }
	}
}
