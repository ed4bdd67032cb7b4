/*
 * Wraps an object delete factory so each delete task it creates runs the class's before-delete
 * triggers ahead of the wrapped delete.
 */
using Rallevex.EnterpriseServices.DomainObjects2.Tasks;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal sealed class BeforeTriggerDeleteFactory : TriggerFactoryBase<IDmoDeleterFactory>, IDmoDeleterFactory
    {
        public BeforeTriggerDeleteFactory(IDmoDeleterFactory baseFactory, DmoInfo dmoInfo) : base(baseFactory, dmoInfo)
        {
        }

        #region IDmoDeleterFactory Members

        public IDeleteTask CreateDeleter(object dmoObject)
        {
            // The returned task still reports the wrapped delete's affected rows.
            return new BeforeTriggerDeleteTask(BaseFactory.CreateDeleter(dmoObject), mDmoInfo.BeforeDeleteTriggers, dmoObject);
        }

        #endregion
    }
}
