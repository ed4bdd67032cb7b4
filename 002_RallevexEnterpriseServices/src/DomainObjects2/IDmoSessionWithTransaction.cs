using Rallevex.Utils.Data;
using System;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    /// <summary>
    /// 带有附带事务操作的 DmoSession
    /// </summary>
    public interface IDmoSessionWithTransaction : IDmoSession, IDmoSessionBase, IDisposable, IMultiDbEnabled
    {
        /// <summary>
        /// Commit and Rollback end the current transaction.
        /// </summary>
        void Commit();
        /// <summary>
        /// Cancels the changes made in the current transaction.
        /// </summary>
        void Rollback();

        /// <summary>
        /// 是否正在 InTransaction 状态
        /// </summary>
        Boolean InTransaction { get; }
    }
}
