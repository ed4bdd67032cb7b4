/*
 * Decorates an inserter factory. Each inserter from the base factory is wrapped in a
 * OneToManyInserter, so inserting an object also queues the work for its one-to-many details.
 */
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal sealed class OneToManyInserterFactory : OneToManyFactoryBase<IDmoInserterFactory>, IDmoInserterFactory
    {
        public OneToManyInserterFactory(IDmoInserterFactory baseFactory, ITypeDesc dmoClass)
            : base(baseFactory, dmoClass)
        {
        }

        public IDmoTask CreateInserter(object dmoObject)
        {
            IDmoTask baseInserter = BaseFactory.CreateInserter(dmoObject);
            return new OneToManyInserter(baseInserter, DmoInfo, dmoObject);
        }
    }
}
