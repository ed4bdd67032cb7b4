/*
 * Base class for the Pro1 converters. It applies the allowNull flag to JSON null on read and to a
 * null value on write, and supplies Pro1DefaultValue, which as a public member also satisfies
 * IRpcType for subclasses.
 */
using System.Diagnostics;
using Rallevex.Json;

namespace Rallevex.JsonRpc.Client.RpcTypes
{
	internal abstract class NullableRpcType
	{
		protected NullableRpcType(bool allowNull)
		{
			mAllowNull = allowNull;
		}

		private readonly bool mAllowNull;

		protected bool AllowNull { get { return mAllowNull; } }

		protected abstract string TypeString { get; }
		protected abstract object NonNullDefaultValue { get; }

		protected bool IsNullJson<T>(ForwardReader reader, out T val)
		{
			var json = reader.Value;
			if (json == null)
			{
				if (!mAllowNull)
				{
					throw new JsonRpcException(TypeString + " not allow null");
				}
				val = default(T);
				return true;
			}
			// The assert runs only in DEBUG builds; elsewhere a JSON value of the wrong kind fails
			// at the cast below with InvalidCastException.
			Debug.Assert(json is T, TypeString + " get unexpected value: " + json);
			val = (T) json;
			return false;
		}

		protected bool FilterNullValue<T>(JsonWriter writer, object val, out T v)
		{
			if (val == null)
			{
				if (!mAllowNull)
				{
                    throw new JsonRpcException(TypeString + " not allow null");
				}
				writer.WriteNull();
				v = default(T);
				// Returning false tells the caller that null was already written and nothing more
				// should be.
				return false;
			}
			v = (T) val;
			return true;
		}

		public object Pro1DefaultValue
		{
			get { return AllowNull ? null : NonNullDefaultValue; }
		}
	}

}
