/*
 * Inserts an object, then handles each of its one-to-many fields. For every field it queues a
 * OneToManyDetailsforeignerKeysUpdater built from the owner, followed by a
 * OneToManyDetailsInserter for the field's list. The owner is inserted now; the detail work runs
 * only when the session runs the queued tasks.
 */
using Rallevex.Utils;
using Rallevex.Utils.TypeDescs;
using Rallevex.EnterpriseServices.DomainObjects2.DmoInfos;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal sealed class OneToManyInserter : OneToManyTaskBase, IDmoTask
    {
        public OneToManyInserter(IDmoTask baseInserter, DmoInfo dmoInfo, object dmoObject)
            : base(baseInserter, dmoInfo, dmoObject)
        {
        }

        public void Execute(IDmoSessionService session)
        {
            PCheck.IsNotNullA(session, "session");
            mBaseTask.Execute(session);

            foreach (OneToManyFieldInfo field in mDmoInfo.OneToManyFields)
            {
                IDmoList list = field.GetValue(mDmoObject);
                session.AddTask(new OneToManyDetailsforeignerKeysUpdater(mDmoInfo, field, mDmoObject));
                session.AddTask(new OneToManyDetailsInserter(field.DetailInfo, list));
            }
        }
    }
}
