using System;
using Rallevex.Json;

namespace Rallevex.JsonRpc.Client.RpcTypes
{
    using Object = System.Object;

	internal sealed class DoubleRpcTypePro1 : NullableRpcType, IRpcType
	{
		public DoubleRpcTypePro1(bool allowNull) : base(allowNull) { }

		public Type Type { get { return AllowNull ? typeof(double?) : typeof(double); } }

		protected override string TypeString
		{
			get { return AllowNull ? "double?" : "double"; }
		}

		public object FromJson(ForwardReader reader)
		{
			double json;
			if (IsNullJson(reader, out json))
				return null;
			return json;
		}

		public void ToJson(JsonWriter writer, object val)
		{
			double v;
			if (FilterNullValue(writer, val, out v))
				writer.Write(v);
		}

		protected override object NonNullDefaultValue
		{
			get { return 0.0; }
		}
	}

    internal sealed class NDoubleRpcType : IRpcType
    {
        public Type Type { get { return typeof (double?); } }

        public object FromJson(ForwardReader reader)
        {
            return Convert.ToDouble(reader.Value);
        }

        public void ToJson(JsonWriter writer, object val)
        {
            writer.Write((double) val);
        }

        public object Pro1DefaultValue
        {
            get { throw new NotSupportedException(); }
        }
    }
}
