/*
 * Wraps a by-ID delete factory so each delete task it creates first runs the class's before-delete
 * triggers, then the wrapped delete.
 */
using Rallevex.EnterpriseServices.DomainObjects2.Tasks;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal sealed class BeforeTriggerDeleteByIDFactory : TriggerFactoryBase<IDmoDeleterByIDFactory>, IDmoDeleterByIDFactory
    {
        public BeforeTriggerDeleteByIDFactory(IDmoDeleterByIDFactory baseFactory, DmoInfo dmoInfo)
            : base(baseFactory, dmoInfo)
        {
        }

        #region IDmoDeleterByIDFactory Members

        public IDmoTask CreateDeleter(IDmoIdentity id)
        {
            // The triggers come from the DmoInfo given at construction.
            return new BeforeTriggerDeleteByIDTask(BaseFactory.CreateDeleter(id), mDmoInfo.BeforeDeleteTriggers, id);
        }

        #endregion
    }
}
