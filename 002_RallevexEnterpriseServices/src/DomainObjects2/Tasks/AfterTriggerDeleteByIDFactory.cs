/*
 * Wraps a by-ID delete factory so each delete task it creates runs the class's after-delete
 * triggers once the wrapped delete has finished.
 */
using Rallevex.EnterpriseServices.DomainObjects2.Tasks;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal sealed class AfterTriggerDeleteByIDFactory : TriggerFactoryBase<IDmoDeleterByIDFactory>, IDmoDeleterByIDFactory
    {
        public AfterTriggerDeleteByIDFactory(IDmoDeleterByIDFactory baseFactory, DmoInfo dmoInfo)
            : base(baseFactory, dmoInfo)
        {
        }

        #region IDmoDeleterByIDFactory Members

        public IDmoTask CreateDeleter(IDmoIdentity id)
        {
           // The triggers come from the DmoInfo given at construction.
           return new AfterTriggerDeleteByIDTask(BaseFactory.CreateDeleter(id), mDmoInfo.AfterDeleteTriggers, id);
        }

        #endregion
    }
}
