/*
 * Integer converters. The Pro1 variants take null handling from NullableRpcType and read a JSON
 * number as a double; Int64RpcTypePro1 also accepts a decimal string and writes large magnitudes
 * as strings. The N-prefixed and Int16 variants convert reader.Value directly and have no default
 * value.
 */
using System;
using Rallevex.Json;

namespace Rallevex.JsonRpc.Client.RpcTypes
{
    using Object = System.Object;

    internal sealed class Int16RpcType : IRpcType
    {
        public Type Type { get { return typeof(short?); } }

        public object FromJson(ForwardReader reader)
        {
            // Convert.ToInt16 rounds a double to the nearest integer and throws OverflowException
            // outside the short range.
            return Convert.ToInt16(reader.Value);
        }

        public void ToJson(JsonWriter writer, object val)
        {
            writer.Write((short)val);
        }

        public object Pro1DefaultValue
        {
            get { throw new NotSupportedException(); }
        }
    }

	internal sealed class Int32RpcTypePro1 : NullableRpcType, IRpcType
	{
		public Int32RpcTypePro1(bool allowNull) : base(allowNull) { }

		public Type Type { get { return AllowNull ? typeof(int?) : typeof(int); } }

		protected override string TypeString
		{
			get { return AllowNull ? "int?" : "int"; }
		}

		public object FromJson(ForwardReader reader)
		{ 
			double json;
			if (IsNullJson(reader, out json))
				return null;
			// The cast truncates toward zero, e.g. 3.9 becomes 3, unlike Convert.ToInt32 in
			// NInt32RpcType, which gives 4.
			return (int)json;
		}

		public void ToJson(JsonWriter writer, object val)
		{
			int v;
			if (FilterNullValue(writer, val, out v))
				writer.Write(v);
		}

		protected override object NonNullDefaultValue
		{
			get { return 0; }
		}
	}

    internal sealed class NInt32RpcType : IRpcType
    {
        public Type Type { get { return typeof(int?); } }

        public object FromJson(ForwardReader reader)
        {
            return Convert.ToInt32(reader.Value);
        }

        public void ToJson(JsonWriter writer, object val)
        {
            writer.Write((int)val);
        }

        public object Pro1DefaultValue
        {
            get { throw new NotSupportedException(); }
        }
    }

	internal sealed class Int64RpcTypePro1 : NullableRpcType, IRpcType
	{
		public Int64RpcTypePro1(bool allowNull) : base(allowNull) { }

		public Type Type { get { return AllowNull ? typeof(long?) : typeof(long); } }

		protected override string TypeString
		{
			get { return AllowNull ? "long?" : "long"; }
		}

		public object FromJson(ForwardReader reader)
		{
			// object is used so both a double and a string pass IsNullJson unchanged.
			object json;
			if (IsNullJson(reader, out json))
				return null;

			// 本程序把long也作为double，以免出错处理
			// 小于一千万亿则保持精度，否则以字符串传递
			if (json is double)
			{
				return (long)(double)json;	
			}
			else
			{
				return long.Parse((string)json);
			}
		}

		/// <summary>
		/// Values at or beyond ±900000000000000 travel as strings; anything inside stays well under
		/// 2^53, where every integer is exact as a double.
		/// </summary>
		const long mMaxPreciousInt64 = 900000000000000L; // 可以完整表示
		const long mMinPreciousInt64 = -900000000000000L; // 可以完整表示

		public void ToJson(JsonWriter writer, object val)
		{
			long v;
			if (FilterNullValue(writer, val, out v))
			{
				// For example, 123 is written as the number 123.0, while 900000000000000 is
				// written as the string "900000000000000"; FromJson accepts both.
				if (v >= mMaxPreciousInt64 || v <= mMinPreciousInt64)
					writer.Write(v.ToString()); // 以字符串形式传送
				else
					writer.Write((double)v);
			}
		}

		protected override object NonNullDefaultValue
		{
			get { return 0L; }
		}
	}

    internal sealed class NInt64RpcType : IRpcType
    {
        public Type Type { get { return typeof(long?); } }

        public object FromJson(ForwardReader reader)
        {
            // No string form is handled here: reader.Value must be a boxed double.
            return (long) (double) reader.Value;
        }

        public void ToJson(JsonWriter writer, object val)
        {
            writer.Write((double) (long) val);
        }

        public object Pro1DefaultValue
        {
            get { throw new NotSupportedException(); }
        }
    }
}
