/*
 * Base for field map attributes that point to another domain class. It stores that class and
 * answers the joinable interface explicitly, passing it together with the owning class and
 * property to the inherited GetJoinConditions overload.
 */
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    public abstract class ReferenceToBaseAttribute : FieldMapBaseAttribute, IJoinableFieldMapAttribute
    {
        private readonly ITypeDesc mRefDmoClass;

        protected ReferenceToBaseAttribute(ITypeDesc refDmoClass)
        {
            mRefDmoClass = refDmoClass;
        }

        public ITypeDesc RefDmoClass
        {
            get { return mRefDmoClass; }
        }

        JoinCondition[] IJoinableFieldMapAttribute.GetJoinConditions(ITypeDesc dmoClass, IPropertyDesc dmoProp)
        {
            return GetJoinConditions(dmoClass, dmoProp, RefDmoClass);
        }
    }
}
