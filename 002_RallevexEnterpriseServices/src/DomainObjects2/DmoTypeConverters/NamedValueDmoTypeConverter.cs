/*
 * Two converters for NamedValue<T>; BaseDmoTypeConverters picks between them by the type's storage
 * type. One stores the value in a byte column and the other in an Int16 column, and both declare
 * the column as not allowing null. A null value in either direction fails, so nullable named
 * values reach these converters only through NullableTypeDmoTypeConverter, which stops null first.
 */
using System;
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DmoTypeConverters {
	internal sealed class NamedValueByteDmoTypeConverter<T>:IDmoTypeConverter {
		public ITypeDesc Type {
			get { return TypeDesc.Get(typeof(NamedValue<T>)); }
		}

		public MetaType GetDBType() {
            MetaType result = MetaType.CreateDefault(typeof(byte));
            result.AllowNull = false;
            return result;
		}

		public object FromDB(object dbVal) {
			if(dbVal ==null) {
				throw new RallevexLibException("NamedValue<T>不支持空值，请使用NamedValue<T>?");
			}
			// Convert.ToByte accepts any convertible number but throws OverflowException outside 0
			// to 255; for example, 300 fails here. The byte is then widened to Int16 for the
			// constructor.
			return new NamedValue<T>((Int16)System.Convert.ToByte(dbVal));
		}

		public object ToDB(object value) {
			PCheck.IsNotNullA(value,"value");
			PCheck.Assert(value is NamedValue<T>,"Internal error: C408CD40-2DAB-4794-BE80-B2AF48B6CDEF");
            return (byte)((NamedValue<T>)value).Value;	
		}														    
	}

	internal sealed class NamedValueInt16DmoTypeConverter<T>:IDmoTypeConverter {
		public ITypeDesc Type {
			get { return TypeDesc.Get(typeof(NamedValue<T>)); }
		}

		public MetaType GetDBType() {
            MetaType result = MetaType.CreateDefault(typeof(Int16));
            result.AllowNull = false;
            return result;
		}

		public object FromDB(object dbVal) {
			if(dbVal ==null) {
				throw new RallevexLibException("NamedValue<T>不支持空值，请使用NamedValue<T>?");
			}
			// Convert.ToInt16 throws OverflowException for values outside -32768 to 32767.
			return new NamedValue<T>(System.Convert.ToInt16(dbVal));
		}

		public object ToDB(object value) {
			PCheck.IsNotNullA(value,"value");
			PCheck.Assert(value is NamedValue<T>,"Internal error: C408CD40-2DAB-4794-BE80-B2AF48B6CDEF");
            return ((NamedValue<T>)value).Value;	
		}														    
	}
}
