/*
 * Read-only converter that coerces any database value with Converter.ChangeType to a fixed type,
 * stored in its nullable form. GetDBType and ToDB throw NotSupportedException, so it cannot write
 * or describe a column.
 */
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DmoTypeConverters {
    internal sealed class ForceTypeDmoTypeConverter : IDmoTypeConverter {
        private readonly ITypeDesc mType;
        public ForceTypeDmoTypeConverter(ITypeDesc type) {
            mType = type.WrapNullable();
        }
        public ITypeDesc Type {
            get { return mType; }
        }

        public object FromDB(object dbVal) {
            return Converter.ChangeType(dbVal, Type);
        }

        public MetaType GetDBType() {
            throw new System.NotSupportedException();
        }

        public object ToDB(object value) {
            throw new System.NotSupportedException();
        }
    }
}
