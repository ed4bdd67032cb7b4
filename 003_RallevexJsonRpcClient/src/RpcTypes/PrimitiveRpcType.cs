/*
 * Converters for byte arrays, booleans, bytes, date-times and decimals. A byte[] travels as a
 * Base64 string, with null passed through. The Pro1 boolean and date-time types use
 * NullableRpcType for their null rules and encode values as numbers. The N-prefixed, Byte and
 * Decimal types convert reader.Value directly and have no default value.
 */
using System;
using Rallevex.Json;

namespace Rallevex.JsonRpc.Client.RpcTypes
{
    internal sealed class BinRpcType : IRpcType
    {
        public void ToJson(JsonWriter writer, object val)
        {
            if (val == null)
            {
                writer.WriteNull();
            }
            else
            {
                var data = (byte[])val;
                writer.Write(Convert.ToBase64String(data));
            }
        }

        public object FromJson(ForwardReader reader)
        {
            var json = reader.Value;
            // A JSON null becomes a null array; any other value must be a Base64 string, or
            // Convert.FromBase64String throws FormatException.
            return json == null ? null : Convert.FromBase64String((string)json);
        }

        public Type Type { get { return typeof(byte[]); } }

        public object Pro1DefaultValue
        {
            get { return null; }
        }
    }

    internal sealed class BoolRpcTypePro1 : NullableRpcType, IRpcType
    {
        public BoolRpcTypePro1(bool allowNull) : base(allowNull)
        {
        }

        public Type Type { get { return AllowNull ? typeof(bool?) : typeof(bool); } }

        protected override string TypeString
        {
            get { return !AllowNull ? "bool" : "bool?"; }
        }

        public object FromJson(ForwardReader reader)
        {
			double val;
            if (IsNullJson(reader, out val))
            {
				return null;
            }
            // Any nonzero number reads as true, e.g. 2 gives true and 0 gives false.
            return (val != 0 ? true : false);
        }

        public void ToJson(JsonWriter writer, object val)
        {
			bool v;
			if (FilterNullValue(writer, val, out v))
            {
				// Written as the number 1 or 0 to match FromJson, whereas NBoolRpcType writes a
				// JSON boolean.
				writer.Write(v ? 1 : 0);
            }
		}

		protected override object NonNullDefaultValue
		{
			get { return false; } // 怎么序列化反序列化都无损失
		}
	}

    internal sealed class NBoolRpcType : IRpcType
    {
        public Type Type { get { return typeof(bool?); } }

        public object FromJson(ForwardReader reader)
        {
            // Returns whatever the reader holds, without conversion or null checks.
            return reader.Value;
        }

        public void ToJson(JsonWriter writer, object val)
        {
            writer.Write((bool)val);
        }

        public object Pro1DefaultValue
        {
            get { throw new NotSupportedException(); }
        }
    }

    internal sealed class ByteRpcType : IRpcType
    {
        public Type Type { get { return typeof(byte?); } }

        public object FromJson(ForwardReader reader)
        {
            // Convert.ToByte rounds a double to the nearest integer and throws OverflowException
            // outside 0 to 255.
            return Convert.ToByte(reader.Value);
        }

        public void ToJson(JsonWriter writer, object val)
        {
            writer.Write((byte)val);
        }

        public object Pro1DefaultValue
        {
            get { throw new NotSupportedException(); }
        }
    }

	internal sealed class DateTimeRpcTypePro1 : NullableRpcType, IRpcType
	{
		public DateTimeRpcTypePro1(bool allowNull) : base(allowNull) { }

		/// <summary>
		/// The epoch for the seconds count, shifted by the local zone's base UTC offset.
		/// BaseUtcOffset ignores daylight saving, so the shift is the same all year.
		/// </summary>
		private static readonly DateTime ZeroTime = new DateTime(2016, 1, 1) + TimeZoneInfo.Local.BaseUtcOffset;

		public Type Type{ get { return AllowNull ? typeof(DateTime?) : typeof(DateTime); } }
		protected override string TypeString
		{
			get{ return AllowNull ? "datetime?" : "datetime"; }
		}

		public object FromJson(ForwardReader reader)
		{
			double json;
			if (IsNullJson(reader, out json))
				return null;
			// Truncates the JSON number to whole seconds first, e.g. 90.7 gives the epoch plus 1
			// minute 30 seconds.
			return ZeroTime + new TimeSpan((long)json * TimeSpan.TicksPerSecond);
		}

		public void ToJson(JsonWriter writer, object val)
		{
			DateTime time;
			if (FilterNullValue(writer, val, out time))
				writer.Write((time - ZeroTime).TotalSeconds);
		}
		protected override object NonNullDefaultValue
		{
			// DateTime.MinValue lies before the epoch, so it serializes as a large negative
			// seconds count.
			get { return DateTime.MinValue; }
		}
	}

    internal sealed class NDateTimeRpcType : IRpcType
    {
        public Type Type { get { return typeof(DateTime?); } }

        public object FromJson(ForwardReader reader)
        {
            // Expects the string form that JsonHelper.DecodeDateTime reads, not the seconds
            // encoding used by DateTimeRpcTypePro1.
            return Rallevex.Json.JsonHelper.DecodeDateTime((string)reader.Value);
        }

        public void ToJson(JsonWriter writer, object val)
        {
            writer.Write(Rallevex.Json.JsonHelper.EncodeDateTime((DateTime)val));
        }

        public object Pro1DefaultValue
        {
            get { throw new NotSupportedException(); }
        }
    }

    internal sealed class DecimalRpcType : IRpcType
    {
        public Type Type { get { return typeof(decimal?); } }

        public object FromJson(ForwardReader reader)
        {
            // Convert.ToDecimal accepts the reader's double or a numeric string, and returns 0 for
            // null.
            return Convert.ToDecimal(reader.Value);
        }

        public void ToJson(JsonWriter writer, object val)
        {
            writer.Write((decimal)val);
        }

        public object Pro1DefaultValue
        {
            get { throw new NotSupportedException(); }
        }
    }
}
