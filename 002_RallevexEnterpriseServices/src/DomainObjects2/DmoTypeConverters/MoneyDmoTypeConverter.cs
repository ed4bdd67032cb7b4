/*
 * Converts Money<T> by way of its Value on write and through Convert.ToDecimal on read, so any
 * numeric database value is accepted. A null read throws, which leaves nullable money to the
 * nullable wrapper.
 */
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DmoTypeConverters {
	internal sealed class MoneyDmoTypeConverter<T>:IDmoTypeConverter {
		public ITypeDesc Type {
			get { return TypeDesc.Get(typeof(Money<T>)); }
		}

		public MetaType GetDBType() {
			return MetaType.CreateDefault(Type);
		}

		public object FromDB(object dbVal) {
			if(dbVal ==null) {
				throw new RallevexLibException("Money<T>不支持空值，请使用Money<T>?");
			}
			return (Money<T>)System.Convert.ToDecimal(dbVal);
		}

		public object ToDB(object value) {
			PCheck.IsNotNullA(value,"value");
			PCheck.Assert(value is Money<T>,"Internal error: C408CD40-2DAB-4794-BE80-B2AF48B6CDEF");
            return ((Money<T>)value).Value;
		}
	}
}
