/*
 * Wraps an insert factory so every insert task it creates runs the class's after-insert triggers
 * once the wrapped insert succeeds.
 */
using Rallevex.EnterpriseServices.DomainObjects2.Tasks;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal sealed class AfterTriggerInsertFactory : TriggerFactoryBase<IDmoInserterFactory>, IDmoInserterFactory
    {
        public AfterTriggerInsertFactory(IDmoInserterFactory factory, DmoInfo dmoInfo) : base(factory, dmoInfo)
        {
        }

        #region IDmoInserterFactory Members

        public IDmoObjectTask CreateInserter(object dmoObject)
        {
            // The trigger list is read from DmoInfo when the task is created.
            return new AfterTriggerTask(BaseFactory.CreateInserter(dmoObject), mDmoInfo.AfterInsertTriggers, dmoObject);
        }

        #endregion
    }
}
