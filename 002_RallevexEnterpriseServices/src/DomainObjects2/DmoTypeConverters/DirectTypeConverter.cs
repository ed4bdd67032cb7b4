/*
 * Type converter that passes values to and from the database unchanged, taking both its type
 * description and its default database meta type from the type argument T.
 */
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DmoTypeConverters
{
    internal sealed class DirectTypeConverter<T> : IDmoTypeConverter
    {
        #region IDmoTypeConverter 成员

        public ITypeDesc Type
        {
            get { return TypeDesc.Get(typeof (T)); }
        }

        public MetaType GetDBType()
        {
            return MetaType.CreateDefault(typeof (T));
        }

        public object FromDB(object dbVal)
        {
            return dbVal;
        }

        public object ToDB(object value)
        {
            return value;
        }

        #endregion
    }
}
