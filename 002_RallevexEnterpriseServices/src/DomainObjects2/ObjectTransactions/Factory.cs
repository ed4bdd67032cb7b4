/*
 * Picks a restorer for an object: IDmoList instances get DmoCollectionRestorer and all others get
 * DmoObjectRestorer, each taken from Object<T>.Instance.
 */
using System;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.ObjectTransactions
{
    internal static class Factory
    {
        #region 方法 (1) 公共静态方法

        public static IObjectRestorer Create(object obj)
        {
            if (obj is IDmoList)
            {
                return Object<DmoCollectionRestorer>.Instance;
            }
            return Object<DmoObjectRestorer>.Instance;
        }
        #endregion
    }
}
