/*
 * Queues an insert task for each item of a detail list, then a follow-up task for the list.
 * Nothing is written to the database here; the queued inserters do the writing.
 */
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    // OneToManyDetailsInserter和OneToManyDetailsUpdater的一个共同点是都
    // 要通过“级联”的方式对“子”的子
    // 对于OneToManyDetailsInserter，级联的方法是调用OneToManyDetailsUpdater
    // 而对于OneToManyDetailsUpdater，还需要另外做一些工作
    internal sealed class OneToManyDetailsInserter : IDmoTask
    {
        private readonly IDmoList mList;
        private readonly DmoInfo mDetailInfo;

        public OneToManyDetailsInserter(DmoInfo detailType, IDmoList list)
        {
            mList = list;
            mDetailInfo = detailType;
        }

        public void Execute(IDmoSessionService session)
        {
            PCheck.IsNotNullA(session, "session");
            
            foreach (object item in mList)
            {
                session.AddTask(mDetailInfo.CreateInserter(item));
            }

            // Added after the item inserts, so it is queued once every item already has its task.
            session.AddTask(new OneToManyDetailsAfterCommit(mList));
        }
    }
}
