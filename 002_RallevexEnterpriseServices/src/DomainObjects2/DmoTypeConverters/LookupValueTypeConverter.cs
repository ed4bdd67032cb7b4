/*
 * Maps LookupValue to an Int32 column through ToInt32 and FromInt32. FromDB unboxes with an Int32
 * cast, so a boxed long or short from the reader throws InvalidCastException.
 */
using System;
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DmoTypeConverters {
    internal sealed class LookupValueTypeConverter : IDmoTypeConverter {
        public ITypeDesc Type {
            get { return TypeDesc.Get(Type<LookupValue>.V); }
        }

        public MetaType GetDBType() {
            return MetaType.CreateDefault(typeof(Int32));
        }

        public object FromDB(object dbVal) {
            return LookupValue.FromInt32((Int32)dbVal);
        }

        public object ToDB(object value) {
            return ((LookupValue)value).ToInt32();
        }
    }
}
