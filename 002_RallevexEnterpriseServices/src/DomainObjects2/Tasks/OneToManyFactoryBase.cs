/*
 * Decorating factory base that also remembers a domain class. It loads that class's DmoInfo on
 * first access and reuses it afterwards, so the lookup happens once per instance.
 */
using Rallevex.Utils;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    abstract class OneToManyFactoryBase<T> : DecorateFactoryBase<T>
    {
        private readonly ITypeDesc mDmoClass;
        private DmoInfo mDmoInfo;

        protected OneToManyFactoryBase(T baseFactory, ITypeDesc dmoClass)
            : base(baseFactory)
        {
            mDmoClass = dmoClass;
        }
        protected DmoInfo DmoInfo
        {
            get
            {
                if(mDmoInfo == null)
                    mDmoInfo = DmoInfo.Get(mDmoClass);
                return mDmoInfo;
            }
        }
    }
}
