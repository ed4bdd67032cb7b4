/*
 * Base for converters that decorate another converter. Every member forwards to the wrapped
 * converter and is virtual, so a subclass overrides only the behaviour it changes and calls base
 * for the rest.
 */
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DmoTypeConverters {
    internal abstract class DmoTypeConverterWrapBase : IDmoTypeConverter {
        private readonly IDmoTypeConverter mBaseConverter;
        protected DmoTypeConverterWrapBase(IDmoTypeConverter baseConverter) {
            mBaseConverter = baseConverter;
        }
        public virtual object FromDB(object dbVal) {
            return mBaseConverter.FromDB(dbVal);
        }
        public virtual object ToDB(object value) {
            return mBaseConverter.ToDB(value);
        }
        public virtual MetaType GetDBType() {
            return mBaseConverter.GetDBType();
        }
        public virtual ITypeDesc Type {
            get { return mBaseConverter.Type; }
        }
    }
}
