/*
 * DecorateTask keeps the wrapped task for decorators. AfterTriggerDeleteByIDTask deletes by ID and
 * then runs after-delete triggers on the object.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DmoInfos;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    abstract class DecorateTask<T> where T : IDmoTask
    {
        private readonly T mBaseTask;

        protected DecorateTask(T baseTask)
        {
            this.mBaseTask = baseTask;
        }

        public T BaseTask
        {
            get { return mBaseTask; }
        }
    }

    internal sealed class AfterTriggerDeleteByIDTask : DecorateTask<IDmoTask>, IDmoTask
    {
        private readonly IDmoIdentity mID;
        private readonly DmoInfos.AfterTriggerList mTriggers;

        public AfterTriggerDeleteByIDTask(IDmoTask baseTask, DmoInfos.AfterTriggerList triggers, IDmoIdentity id) : base(baseTask)
        {
            mID = id;
            mTriggers = triggers;
        }

        #region IDmoTask Members

        public void Execute(IDmoSessionService service)
        {
            // The service must also be an IDmoSession; otherwise this cast throws
            // InvalidCastException.
            IDmoSession session = (IDmoSession)service;
            // The object is loaded before the delete, so the triggers receive it as it was before
            // it was removed.
            object dmoObject = session.Load(mID);
            BaseTask.Execute(service);
            mTriggers.Execute(service, session, dmoObject);
        }

        #endregion
    }
}
