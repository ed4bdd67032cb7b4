/*
 * Saves the changes of one detail list. It queues an insert for each new item, a delete for each
 * removed object or removed id, and an update for each modified item. It then queues the same kind
 * of task for every nested list of the items that are not new, and finally a follow-up task for
 * the list. All work is queued on the session rather than run here.
 */
using System.Collections.Generic;
using System.Linq;
using Rallevex.EnterpriseServices.DomainObjects2.DmoInfos;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    // 对应SD6的DataObjectMeta.TryUpdateDetailAggregates，就是更新一对多的对象
    // 创建OneToManyDetailsUpdater的地方是：OneToManyUpdater
    internal sealed class OneToManyDetailsUpdater : IDmoTask
    {
        private readonly IDmoList mList;
        private readonly DmoInfo mDetailInfo;
        public OneToManyDetailsUpdater(DmoInfo detailType, IDmoList list)
        {
            mList = list;
            mDetailInfo = detailType;
        }

        public void Execute(IDmoSessionService session)
        {
            foreach (object newObj in mList.GetNewObjects())
            {
                session.AddTask(mDetailInfo.CreateInserter(newObj));
            }

            foreach (object deletedObj in mList.GetDeletedObjects())
            {
                session.AddTask(mDetailInfo.CreateDeleter(deletedObj));
            }

            // Items removed by identity alone have no object, so each deleter is created from the
            // identity.
            foreach (IDmoIdentity idDeleted in mList.GetDeletedByIDs())
            {
                session.AddTask(mDetailInfo.CreateDeleter(idDeleted));
            }

            foreach (object modifedObj in mList.GetModifedObjects())
            {
                session.AddTask(mDetailInfo.CreateUpdater(modifedObj));
            }

            UpdateCascade(session);

            session.AddTask(new OneToManyDetailsAfterCommit(mList));
        }

        // 级联
        private void UpdateCascade(IDmoSessionService session)
        {
            // Every item of the list but a new one is visited, not only modified ones, because a
            // nested list may change while its owner stays unchanged. A new item's inserter saves
            // its own details.
            var newObjects = new HashSet<object>(mList.GetNewObjects().Cast<object>());
            // Two list fields and three existing items, for example, queue six updaters: one per
            // field per item.
            foreach (OneToManyFieldInfo oneToManyField in mDetailInfo.OneToManyFields)
            {
                foreach (object dmo in mList)
                {
                    // The HashSet uses the objects' own equality, so an existing item that
                    // compares equal to a new one is skipped as well.
                    if (newObjects.Contains(dmo)) continue;
                    IDmoList childList = oneToManyField.GetValue(dmo);
                    // Each nested updater repeats this process one level down, so the cascade
                    // follows the lists as deep as they nest.
                    session.AddTask(new OneToManyDetailsUpdater(oneToManyField.DetailInfo, childList));
                }
            }
        }
    }
}
