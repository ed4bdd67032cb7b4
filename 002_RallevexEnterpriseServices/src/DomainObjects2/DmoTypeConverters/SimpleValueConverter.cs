/*
 * Maps a value type T that implements IConvertible between domain values and database values. The
 * column type is the default for T with nulls disallowed. Reads convert the raw database value
 * with Convert.ChangeType, and writes pass the value through unchanged.
 */
using System;
using System.Diagnostics.Contracts;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DmoTypeConverters
{
	internal sealed class SimpleValueConverter<T> : IDmoTypeConverter
	{
		static SimpleValueConverter()
		{
			Contract.Assert(typeof(IConvertible).IsAssignableFrom(typeof(T)), typeof(T).ToString());
		}

		public ITypeDesc Type
		{
			get
			{
				return TypeDesc.Get(typeof(T));
			}
		}

		public MetaType GetDBType()
		{
			MetaType ret = MetaType.CreateDefault(Type);
			ret.AllowNull = false;
			return ret;
		}

		public Object FromDB(Object dbVal)
		{
			return Convert.ChangeType(dbVal, typeof(T));
		}

		public Object ToDB(Object value)
		{
			return value;
		}
	}

}
