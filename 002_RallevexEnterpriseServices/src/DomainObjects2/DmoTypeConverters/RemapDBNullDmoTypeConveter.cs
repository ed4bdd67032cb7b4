namespace Rallevex.EnterpriseServices.DomainObjects2.DmoTypeConverters {
    /// <summary>
    /// Reads a database null as the given value instead of null; writes are unchanged.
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
    }
}
