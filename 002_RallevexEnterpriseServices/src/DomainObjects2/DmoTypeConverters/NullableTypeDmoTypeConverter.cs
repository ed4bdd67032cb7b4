/*
 * Adds null handling around a non-nullable converter: null passes straight through in both
 * directions, and only non-null values reach the inner converter. Example: around the EntityKey
 * converter, a database null reads as null, while 5L reads as EntityKey.FromInt64(5).
 */
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DmoTypeConverters {
    internal sealed class NullableTypeDmoTypeConverter : IDmoTypeConverter {
        private readonly IDmoTypeConverter mInnerConverter;
        private readonly ITypeDesc mType;
        public NullableTypeDmoTypeConverter(IDmoTypeConverter inner) {
            mInnerConverter = inner;
            mType = inner.Type.WrapNullable();
        }

        public ITypeDesc Type {
            get { return mType; }
        }

        public object FromDB(object dbVal) {
            if (dbVal == null) {
                return null;
            }
            else {
                return mInnerConverter.FromDB(dbVal);
            }
        }

        public object ToDB(object value) {
            if (value == null) {
                return null;
            }
            else {
                return mInnerConverter.ToDB(value);
            }
        }

        public MetaType GetDBType() {
            // Marks the MetaType returned by the inner converter as allowing null and makes its
            // .NET type nullable. It changes that returned instance rather than a copy.
            MetaType result = mInnerConverter.GetDBType();
            result.AllowNull = true;
            result.DotNetType = result.DotNetType.WrapNullable();
            return result;
        }
    }
}
