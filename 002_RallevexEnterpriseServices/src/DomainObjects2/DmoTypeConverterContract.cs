/*
 * Abstract implementation of IDmoTypeConverter whose every member returns null; none is virtual,
 * so subclasses can hide these members but cannot override them.
 */
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2 {
    internal abstract class DmoTypeConverterContract : IDmoTypeConverter {
        public ITypeDesc Type {
            get { return null; }
        }

        public MetaType GetDBType() {
            return null;
        }

        public object FromDB(object dbVal) {
            return null;
        }

        public object ToDB(object value) {
            return null;
        }
    }
}
