/*
 * Decorates a deleter factory so that each deleter it returns is wrapped in a RowVersionDeleter,
 * which fails when no row was affected.
 */
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal sealed class RowVersionDeleterFactory : IDmoDeleterFactory
    {
        private readonly IDmoDeleterFactory mBaseFactory;
        public RowVersionDeleterFactory(IDmoDeleterFactory baseFactory)
        {
            mBaseFactory = baseFactory;
        }

        public IDeleteTask CreateDeleter(object dmoObject)
        {
            return new RowVersionDeleter(mBaseFactory.CreateDeleter(dmoObject));
        }
    }
}
