/*
 * An internal statement node with one extra BuildJoin method, flagged Obsolete so that its uses
 * warn.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery {
    interface IDQStatement : IDQueryDom {
        [System.Obsolete("temporary method to let DQFieldRef determine its ExpressionType")]
        void BuildJoin();
    }
}
