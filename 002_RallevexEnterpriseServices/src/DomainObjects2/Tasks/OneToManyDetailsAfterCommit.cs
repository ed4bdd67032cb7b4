/*
 * Task that, when executed, accepts the pending changes of one detail list, ignoring the session.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    using Rallevex.EnterpriseServices.DomainObjects2;

    internal sealed class OneToManyDetailsAfterCommit : IDmoTask
    {
        private readonly IDmoList mList;

        public OneToManyDetailsAfterCommit(IDmoList list)
        {
            mList = list;
        }

        public void Execute(IDmoSessionService session)
        {
            mList.AcceptChanges();
        }
    }
}
