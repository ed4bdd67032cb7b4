/*
 * Wraps an update factory so every update task it creates runs the class's after-update triggers
 * once the wrapped update succeeds.
 */
using Rallevex.EnterpriseServices.DomainObjects2.Tasks;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal sealed class AfterTriggerUpdaterFactory : TriggerFactoryBase<IDmoUpdaterFactory>, IDmoUpdaterFactory
    {
        public AfterTriggerUpdaterFactory(IDmoUpdaterFactory baseFactory, DmoInfo dmoInfo)
            : base(baseFactory, dmoInfo)
        {
        }

        #region IDmoUpdaterFactory Members

        public IDmoObjectTask CreateUpdater(object dmoObject)
        {
            // The same object is passed to both the wrapped updater and the triggers.
            return new AfterTriggerTask(BaseFactory.CreateUpdater(dmoObject), mDmoInfo.AfterUpdateTriggers, dmoObject);
        }

        #endregion
    }
}
