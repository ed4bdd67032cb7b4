/*
 * A field map that yields join conditions for a class and property.
 */
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2 {
    interface IJoinableFieldMapAttribute {
        JoinCondition[] GetJoinConditions(ITypeDesc dmoClass, IPropertyDesc dmoProp);
    }
}
