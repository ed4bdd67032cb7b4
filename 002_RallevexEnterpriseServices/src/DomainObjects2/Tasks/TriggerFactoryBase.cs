/*
 * Base for trigger factory decorators. It keeps the wrapped factory through DecorateFactoryBase
 * and holds the DmoInfo whose trigger lists are read.
 */
using Rallevex.EnterpriseServices.DomainObjects2.Tasks;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal class TriggerFactoryBase<T> : DecorateFactoryBase<T>
    {
        protected readonly DmoInfo mDmoInfo;

        public TriggerFactoryBase(T baseFactory, DmoInfo dmoInfo) : base(baseFactory)
        {
            mDmoInfo = dmoInfo;
        }
    }
}
