/*
 * Wraps an insert factory so each insert task it creates runs the class's before-insert triggers
 * ahead of the wrapped insert.
 */
using Rallevex.EnterpriseServices.DomainObjects2.Tasks;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal sealed class BeforeTriggerInserterFactory : TriggerFactoryBase<IDmoInserterFactory>, IDmoInserterFactory
    {
        public BeforeTriggerInserterFactory(IDmoInserterFactory baseFactory, DmoInfo dmoInfo) : base(baseFactory, dmoInfo)
        {
        }

        #region IDmoInserterFactory Members

        public IDmoObjectTask CreateInserter(object dmoObject)
        {
            // The same object goes to both the triggers and the wrapped inserter.
            return new BeforeTriggerTask(BaseFactory.CreateInserter(dmoObject), mDmoInfo.BeforeInsertTriggers, dmoObject);
        }

        #endregion
    }
}
