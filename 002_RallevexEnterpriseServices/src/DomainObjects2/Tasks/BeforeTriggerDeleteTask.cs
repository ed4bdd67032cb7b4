/*
 * Decorators that run before-triggers and then the wrapped task. The generic BeforeTriggerTask
 * checks that the service is an IDmoSession, runs the triggers on the object, then executes the
 * wrapped task. BeforeTriggerDeleteTask adds the affected-row count, and the non-generic form
 * fixes the wrapped type to IDmoObjectTask.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DmoInfos;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal class BeforeTriggerTask<TTask> : TriggerTaskBase<DmoInfos.BeforeTriggerList, TTask> , IDmoObjectTask where TTask : IDmoTask
    {
        public BeforeTriggerTask(TTask baseInserter, DmoInfos.BeforeTriggerList triggers, object dmoObject) : base(baseInserter, triggers, dmoObject)
        {
        }

        #region IDmoTask Members
        public void Execute(IDmoSessionService session)
        {
            // Unlike the after-trigger task, this is checked before any trigger runs.
            PCheck.Assert(session is IDmoSession, "Internal error: b8f75b71-86da-46d2-bde3-b1b958228051");
            // If a trigger throws, the wrapped task never runs.
            mTriggers.Execute(session, (IDmoSession)session, mDmoObject);
            BaseTask.Execute(session);
        }

        #endregion
    }

    internal sealed class BeforeTriggerDeleteTask : BeforeTriggerTask<IDeleteTask>, IDeleteTask
    {
        public BeforeTriggerDeleteTask(IDeleteTask baseInserter, DmoInfos.BeforeTriggerList triggers, object dmoObject) : base(baseInserter, triggers, dmoObject)
        {
        }

        #region IDeleteTask Members

        public int RowAffetcted
        {
            // Taken straight from the wrapped delete.
            get { return BaseTask.RowAffetcted; }
        }

        #endregion
        
    }

    internal sealed class BeforeTriggerTask : BeforeTriggerTask<IDmoObjectTask>
    {
        public BeforeTriggerTask(IDmoObjectTask baseInserter, DmoInfos.BeforeTriggerList triggers, object dmoObject) :
                base(baseInserter, triggers, dmoObject)
        {

        }        
    }
}
