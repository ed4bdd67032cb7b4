using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DomainObjects2.DmoTypeConverters {
    /// <summary>
    /// Reads a database null as the given value, and writes that value as null (so the column allows null).
    /// </summary>
    internal sealed class RemapDBNullDmoTypeConveter : DmoTypeConverterWrapBase {
        private readonly object mNullValue;
        public RemapDBNullDmoTypeConveter(IDmoTypeConverter baseConverter, object nullValue) : base(baseConverter) {
            mNullValue = nullValue;
        }

        public override object FromDB(object dbVal) {
            if (dbVal == null) {
                return mNullValue;
            }
            else {
                return base.FromDB(dbVal);
            }
        }

        public override object ToDB(object value) {
            object dbVal = base.ToDB(value);
            return Equals(dbVal, mNullValue) ? null : dbVal;
        }

        public override MetaType GetDBType() {
            MetaType result = base.GetDBType();
            result.AllowNull = true;
            return result;
        }
    }
}
