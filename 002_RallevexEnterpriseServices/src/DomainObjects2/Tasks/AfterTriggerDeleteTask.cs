/*
 * Decorators that run after-triggers once the wrapped task has executed. TriggerTaskBase stores
 * the trigger list and the target object. AfterTriggerTask<TTask> executes the wrapped task, then
 * runs the triggers with the same service passed as the session. AfterTriggerDeleteTask also
 * forwards the affected-row count, and the non-generic AfterTriggerTask fixes the wrapped type to
 * IDmoObjectTask.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DmoInfos;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal abstract class TriggerTaskBase<TList, TTask> : DecorateTask<TTask> where TTask:IDmoTask
    {
        protected readonly TList mTriggers;
        protected readonly object mDmoObject;

        protected TriggerTaskBase(TTask baseTask, TList triggers, object dmoObject) : base(baseTask)
        {
            mTriggers = triggers;
            mDmoObject = dmoObject;
        }

        public object DmoObject
        {
            get { return mDmoObject; }
        }
    }

    internal class AfterTriggerTask<TTask> : TriggerTaskBase<DmoInfos.AfterTriggerList, TTask>, IDmoObjectTask where TTask:IDmoTask
    {
        public AfterTriggerTask(TTask baseTask, DmoInfos.AfterTriggerList triggers, object dmoObject) : base(baseTask, triggers, dmoObject)
        {


        }
        #region IDmoTask Members

        public void Execute(IDmoSessionService session)
        {
            // If the wrapped task throws, the triggers are skipped.
            BaseTask.Execute(session);
            // The service must also be an IDmoSession, and this is checked only after the wrapped
            // task has already run.
            PCheck.Assert(session is IDmoSession, "Internal error: 00080fba-1d0d-4223-9104-5b7ecc500773");
            mTriggers.Execute(session, (IDmoSession)session, mDmoObject);
        }

        #endregion
    }

    internal sealed class AfterTriggerDeleteTask : AfterTriggerTask<IDeleteTask>, IDeleteTask
    {
        public AfterTriggerDeleteTask(IDeleteTask baseTask, DmoInfos.AfterTriggerList triggers, object dmoObject) : base(baseTask, triggers, dmoObject)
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
    
    internal sealed class AfterTriggerTask : AfterTriggerTask<IDmoObjectTask>
    {
        public AfterTriggerTask(IDmoObjectTask baseTask, DmoInfos.AfterTriggerList triggers, object dmoObject)
            : base(baseTask, triggers, dmoObject)
        {
        }
    }
}
