/*
 * Decorates a deleter factory. Each deleter from the base factory is wrapped in a
 * OneToManyDeleter, so deleting an object also queues deletion of its one-to-many details.
 */
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal sealed class OneToManyDeleterFactory : OneToManyFactoryBase<IDmoDeleterFactory>, IDmoDeleterFactory
    {
        public OneToManyDeleterFactory(IDmoDeleterFactory baseFactory, ITypeDesc dmoClass)
            : base(baseFactory, dmoClass)
        {
        }

        public IDeleteTask CreateDeleter(object dmoObject)
        {
            IDeleteTask baseDeleter = BaseFactory.CreateDeleter(dmoObject);
            return new OneToManyDeleter(baseDeleter, DmoInfo, dmoObject);
        }
    }
}
