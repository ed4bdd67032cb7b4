/*
 * Decorates an updater factory for row-versioned classes. Each updater from the base factory is
 * wrapped in a RowVersionUpdater, which advances the object's in-memory version after the update.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal sealed class RowVersionUpdatorFactory : IDmoUpdaterFactory
    {
        private readonly IDmoUpdaterFactory mBaseFactory;
        private readonly IDmoFieldInfo mRowVersionField;
        public RowVersionUpdatorFactory(IDmoUpdaterFactory baseFactory, IDmoFieldInfo rowVersionField)
        {
            mBaseFactory = baseFactory;
            mRowVersionField = rowVersionField;
        }

        public IDmoTask CreateUpdater(object dmoObject)
        {
            return new RowVersionUpdater(mBaseFactory.CreateUpdater(dmoObject), mRowVersionField, dmoObject);
        }
    }
}
