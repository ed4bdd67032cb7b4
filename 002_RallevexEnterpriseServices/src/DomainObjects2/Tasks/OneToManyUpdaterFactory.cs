/*
 * Decorates an updater factory. Each updater from the base factory is wrapped in a
 * OneToManyUpdater, so updating an object also queues the saving of changes in its one-to-many
 * lists.
 */
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal sealed class OneToManyUpdaterFactory : OneToManyFactoryBase<IDmoUpdaterFactory>, IDmoUpdaterFactory
    {
        public OneToManyUpdaterFactory(IDmoUpdaterFactory baseFactory, ITypeDesc dmoClass)
            : base(baseFactory, dmoClass)
        {
        }

        public IDmoTask CreateUpdater(object dmoObject)
        {
            IDmoTask baseInserter = BaseFactory.CreateUpdater(dmoObject);
            return new OneToManyUpdater(baseInserter, DmoInfo, dmoObject);
        }
    }
}
