/*
 * SqlUtilTransaction whose doDispose does nothing. Dispose still rolls back an open transaction
 * but leaves the ISqlUtil undisposed.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2
{
    using System;
    using System.Data;
    using Rallevex.Utils;
    using Rallevex.Utils.Data;

    internal sealed class TempDbDmoTransaction : SqlUtilTransaction
    {
        public TempDbDmoTransaction(Func<ISqlUtil> creator, IsolationLevel iso)
            : base(creator, iso)
        {
        }

        protected override void doDispose()
        {
        }
    }
}
