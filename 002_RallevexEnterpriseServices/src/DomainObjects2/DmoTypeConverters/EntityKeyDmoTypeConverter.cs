/*
 * Stores an EntityKey as a 64-bit integer. FromDB unboxes with a long cast, so the value read must
 * be a boxed long; a boxed int throws InvalidCastException. Null is left to the nullable wrapper.
 */
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DmoTypeConverters {
    internal sealed class EntityKeyDmoTypeConverter : IDmoTypeConverter {
        public ITypeDesc Type {
            get { return TypeDesc.Get(typeof(EntityKey)); }
        }

        public MetaType GetDBType() {
            return MetaType.CreateDefault(typeof(long));
        }

        public object FromDB(object dbVal) {
            return EntityKey.FromInt64((long)dbVal);
        }

        public object ToDB(object value) {
            return ((EntityKey)value).ToInt64();
        }
    }
}
