/*
 * Wraps a short value in a struct tagged with an id type TID, whose names come from the name
 * buffer NamedValue builds for TID. Names are read from that buffer by index, while equality,
 * hashing and ordering use the number alone. Static helpers forward to NamedValue with
 * typeof(TID). Conversions go both ways: IConvertible and casts expose the number, and a
 * TypeConverter parses strings either as numbers or as names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Rallevex.Utils
{
    /// <summary>
    /// 命名的值
    /// </summary>
    /// <typeparam name="TID">标识类型</typeparam>    
    [Serializable]
    [NamedValueTypeConverterFactory]
    public struct NamedValue<TID> : INamedValue, IConvertible, IComparable, IComparable<NamedValue<TID>>, IEquatable<NamedValue<TID>>
    {
        private readonly short mValue;
        /// <summary>
        /// Read once, when NamedValue&lt;TID&gt; is initialised, so Init must come first. A failure
        /// here surfaces as TypeInitializationException, and later changes to the settings are not
        /// seen by this copy.
        /// </summary>
        private static readonly string[] mNames = NamedValue.GetNameBuf(typeof (TID));

        /// <summary>
        /// Any short is accepted, including values with no name; Name then falls back to digits.
        /// </summary>
        public NamedValue(short value)
        {
            this.mValue = value;
        }

        /// <summary>
        /// 值, 当值对应的名字不存在时, 显示为数字形式
        /// </summary>
        public short Value { get { return mValue; } }

        /// <summary>
        /// 名字
        /// </summary>
        public string Name
        {
            get
            {
                try
                {
                    // A value with no name, or outside the buffer, is shown as digits: with the
                    // buffer [A, null, B], 1 and 5 give "1" and "5".
                    string name = mNames[Value];
                    if (name == null) {name = Value.ToString();}
                    return name;
                }
                catch (IndexOutOfRangeException)
                {
                    return Value.ToString();
                }
            }
        }

        Type INamedValue.IDType { get { return typeof(TID); } }

        public override int GetHashCode()
        {
            // Equal values give equal hashes, matching Equals, which compares only the number.
            return Value;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// get all values
        /// </summary>
        public static short[] GetValues()
        {
            return NamedValue.GetValues(typeof(TID));
        }

        public static short[] GetValues(string mask)
        {
            return NamedValue.GetValues(typeof(TID), mask);
        }

        /// <summary>
        /// get all names
        /// </summary>
        public static string[] GetNames()
        {
            return NamedValue.GetNames(typeof(TID));
        }

        public static string[] GetNames(string mask)
        {
            return NamedValue.GetNames(typeof(TID), mask);
        }

        
        public static IDictionary<short, string> GetDictionary()
        {
            return NamedValue.GetDictionary(typeof(TID));
        }

        public static IDictionary<short, string> GetDictionary(string mask)
        {
            return NamedValue.GetDictionary(typeof(TID), mask);
        }

        public static NamedValue<TID> Parse(string name)
        {
            NamedValue<TID> nv;
            if (TryParse(name, out nv)) return nv;
            throw new RallevexLibException("'" + name + "'无法解析为'NamedValue'");
        }

        public static bool TryParse(string name, out NamedValue<TID> val)
        {
            // The match is exact and case-sensitive, unlike NamedValueTypeConverter, which ignores
            // case and also accepts digits.
            int index = Array.IndexOf(mNames, name);
            if (index == -1)
            {
                // On failure the out value is still set, to 0.
                val = new NamedValue<TID>(0);
                return false;
            }

            val = new NamedValue<TID>((short)index);
            return true;
        }

        #region IConvertible 成员

        TypeCode IConvertible.GetTypeCode()
        {
            return TypeCode.Object;
        }

        bool IConvertible.ToBoolean(IFormatProvider provider)
        {
            return this.Value != 0;
        }

        byte IConvertible.ToByte(IFormatProvider provider)
        {
            // Truncates to the low byte: 300 gives 44.
            return unchecked((byte)this.Value);
        }

        char IConvertible.ToChar(IFormatProvider provider)
        {
            return (char)this.Value;
        }

        DateTime IConvertible.ToDateTime(IFormatProvider provider)
        {
            // Delegates to Int16's conversion, which throws InvalidCastException.
            return ((IConvertible)this.Value).ToDateTime(provider);
        }

        decimal IConvertible.ToDecimal(IFormatProvider provider)
        {
            return this.Value;
        }

        double IConvertible.ToDouble(IFormatProvider provider)
        {
            return this.Value;
        }

        short IConvertible.ToInt16(IFormatProvider provider)
        {
            return this.Value;
        }

        int IConvertible.ToInt32(IFormatProvider provider)
        {
            return this.Value;
        }

        long IConvertible.ToInt64(IFormatProvider provider)
        {
            return this.Value;
        }

        sbyte IConvertible.ToSByte(IFormatProvider provider)
        {
            return unchecked((sbyte)this.Value);
        }

        float IConvertible.ToSingle(IFormatProvider provider)
        {
            return this.Value;
        }

        string IConvertible.ToString(IFormatProvider provider)
        {
            return this.ToString();
        }

        object IConvertible.ToType(Type conversionType, IFormatProvider provider)
        {
            // The same closed type returns itself, another NamedValue<> type gets the same number
            // under its own id, and every other target is converted from the short.
            if (conversionType == this.GetType()) return this;
            Type idType;
            if (NamedValue.IsNamedValueType(conversionType, out idType))
                return NamedValue.Create(idType, this.Value);
            return ((IConvertible)this.Value).ToType(conversionType, provider);
        }

        UInt16 IConvertible.ToUInt16(IFormatProvider provider)
        {
            return (ushort)this.Value;
        }

        UInt32 IConvertible.ToUInt32(IFormatProvider provider)
        {
            return (uint)this.Value;
        }

        UInt64 IConvertible.ToUInt64(IFormatProvider provider)
        {
            return (ulong)this.Value;
        }

        #endregion

        #region IComparable 成员

        public int CompareTo(NamedValue<TID> value)
        {
            return this.Value.CompareTo(value.Value);
        }

        int IComparable.CompareTo(object value)
        {
            // Anything else, null included, throws rather than being ordered.
            if (value is NamedValue<TID>) return CompareTo((NamedValue<TID>)value);
            throw new ArgumentException("value必须是NamedValue<TID>类型", "value");
        }

        #endregion

        public override bool Equals(object value)
        {
            // A boxed NamedValue with another id type is never equal, even with the same number.
            if (!(value is NamedValue<TID>)) return false;
            return Equals((NamedValue<TID>)value);
        }

        public bool Equals(NamedValue<TID> value)
        {
            return this.Value == value.Value;
        }

        public static implicit operator NamedValue<TID>(short val)
        {
            return new NamedValue<TID>(val);
        }

        public static explicit operator short(NamedValue<TID> val)
        {
            return val.Value;
        }

        /// <summary>
        /// The implicit conversion to int lets values be compared and switched on as plain numbers,
        /// while short needs an explicit cast.
        /// </summary>
        public static implicit operator int(NamedValue<TID> val)
        {
            return val.Value;
        }

        public static bool operator == (NamedValue<TID> x, NamedValue<TID> y)
        {
            return x.Value == y.Value;
        }

        public static bool operator != (NamedValue<TID> x, NamedValue<TID> y)
        {
            return x.Value != y.Value;
        }
    }

    /// <summary>
    /// String-to-NamedValue conversion for one id type, created by the factory attribute below.
    /// </summary>
    sealed class NamedValueTypeConverter : TypeConverter
    {
        private readonly Type mIDType;

        public NamedValueTypeConverter(Type idType)
        {
            this.mIDType = idType;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // CanConvertFrom allows only strings, and a value of another type fails this cast.
            string strVal = (string)value;

            // 先以数字格式解析（因为NamedValue默认就是数字）
            short n;
            // Because digits are tried first, a name made only of digits can never be matched by
            // name.
            if (Int16.TryParse(strVal, System.Globalization.NumberStyles.Integer, culture, out n))
            {
                return NamedValue.Create(this.mIDType, n);
            }

            // 以名字格式解析
            string[] names = NamedValue.GetNameBuf(this.mIDType);
            // The first name equal to the input, ignoring case under the invariant culture, wins,
            // and its index becomes the value.
            for (int i = 0; i < names.Length; i++)
            {
                if ((names[i] != null)
                    && (0 == StringComparer.InvariantCultureIgnoreCase.Compare(names[i], strVal)))
                {
                    return NamedValue.Create(this.mIDType, unchecked((short)i));
                }
            }

            throw new RallevexLibException("'{0}'不能转换为NamedValue<{1}>", strVal, this.mIDType.Name);
        }
    }

    sealed class NamedValueTypeConverterFactoryAttribute : TypeConverterFactoryAttribute
    {
        public override TypeConverter Create(Type type)
        {
            PCheck.Assert(type.GetGenericTypeDefinition() == typeof(NamedValue<>));
            // A closed NamedValue<X> yields a converter for the id type X.
            Type idType = type.GetGenericArguments()[0];
            return new NamedValueTypeConverter(idType);
        }
    }
}
