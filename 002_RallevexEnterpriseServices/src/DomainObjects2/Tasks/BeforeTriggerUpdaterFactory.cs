/*
 * Wraps an update factory so each update task it creates runs the class's before-update triggers
 * ahead of the wrapped update.
 */
using Rallevex.EnterpriseServices.DomainObjects2.Tasks;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal sealed class BeforeTriggerUpdaterFactory : TriggerFactoryBase<IDmoUpdaterFactory>, IDmoUpdaterFactory
    {
        public BeforeTriggerUpdaterFactory(IDmoUpdaterFactory baseFactory, DmoInfo dmoInfo)
            : base(baseFactory, dmoInfo)
        {
        }

        #region IDmoUpdaterFactory Members

        public IDmoObjectTask CreateUpdater(object dmoObject)
        {
            // The trigger list is read from the DmoInfo given at construction.
            return new BeforeTriggerTask(BaseFactory.CreateUpdater(dmoObject), mDmoInfo.BeforeUpdateTriggers, dmoObject);
        }

        #endregion
    }
}
