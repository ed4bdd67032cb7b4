/*
 * Decorates an inserter factory for row-versioned classes. Each inserter from the base factory is
 * wrapped in a RowVersionInserter bound to the given version field and the object.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal sealed class RowVersionInserterFactory : DecorateFactoryBase<IDmoInserterFactory>, IDmoInserterFactory
    {
        private readonly IDmoFieldInfo mRowVersionField;
        public RowVersionInserterFactory(IDmoInserterFactory baseFactory, IDmoFieldInfo rowVersionField)
            : base(baseFactory)
        {
            mRowVersionField = rowVersionField;
        }

        public IDmoTask CreateInserter(object dmoObject)
        {
            return new RowVersionInserter(BaseFactory.CreateInserter(dmoObject), mRowVersionField, dmoObject);
        }
    }
}
