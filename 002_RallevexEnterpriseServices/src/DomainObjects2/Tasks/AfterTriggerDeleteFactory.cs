/*
 * Wraps an object delete factory so each delete task it returns runs the class's after-delete
 * triggers after the wrapped delete. The returned task still exposes the wrapped delete's
 * affected-row count.
 */
using Rallevex.EnterpriseServices.DomainObjects2.Tasks;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal sealed class AfterTriggerDeleteFactory : TriggerFactoryBase<IDmoDeleterFactory>, IDmoDeleterFactory
    {
        public AfterTriggerDeleteFactory(IDmoDeleterFactory baseFactory, DmoInfo dmoInfo) : base(baseFactory, dmoInfo)
        {
        }

        #region IDmoDeleterFactory Members

        public IDeleteTask CreateDeleter(object dmoObject)
        {
            return new AfterTriggerDeleteTask(BaseFactory.CreateDeleter(dmoObject), mDmoInfo.AfterDeleteTriggers, dmoObject);
        }

        #endregion
    }
}
