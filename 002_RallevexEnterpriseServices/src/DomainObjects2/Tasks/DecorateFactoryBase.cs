/*
 * Base for factories that wrap another factory of the same type T; the inner factory is required
 * non-null and is exposed as BaseFactory.
 */
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    abstract class DecorateFactoryBase<T>
    {
        private readonly T mBaseFactory;

        protected DecorateFactoryBase(T baseFactory)
        {
            PCheck.IsNotNullA(baseFactory, "baseFactory");
            
            mBaseFactory = baseFactory;
        }

        public T BaseFactory
        {
            get { return mBaseFactory; }
        }
    }
}
