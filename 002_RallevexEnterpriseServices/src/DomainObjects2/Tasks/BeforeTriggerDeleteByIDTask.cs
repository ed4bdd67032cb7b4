/*
 * Deletes by ID after loading the object and running before-delete triggers on it.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DmoInfos;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal sealed class BeforeTriggerDeleteByIDTask : DecorateTask<IDmoTask>, IDmoTask
    {
        private readonly IDmoIdentity mID;
        private readonly DmoInfos.BeforeTriggerList mTriggers;

        public BeforeTriggerDeleteByIDTask(IDmoTask baseTask, DmoInfos.BeforeTriggerList triggers, IDmoIdentity id)
            : base(baseTask)
        {
            mID = id;
            mTriggers = triggers;
        }

        #region IDmoTask Members

        public void Execute(IDmoSessionService service)
        {
            // The service must also implement IDmoSession; otherwise the cast throws.
            IDmoSession session = (IDmoSession)service;
            // The triggers get the loaded object, because the task itself only holds the ID.
            object dmoObject = session.Load(mID);
            // A throwing trigger stops the delete from running.
            mTriggers.Execute(service, session, dmoObject);
            BaseTask.Execute(service);
        }

        #endregion
    }
}
