using System;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DomainObjects2 {
    public interface IDmoTransaction : IDisposable {
        /// <summary>
        /// 开始一个事务
        /// </summary>
        void Begin();

        /// <summary>
        /// 提交事务
        /// </summary>
        void Commit();

        /// <summary>
        /// 回滚事务
        /// </summary>
        void Rollback();

        /// <summary>
        /// 可以用于执行事务的 ISqlUtil 接口
        /// </summary>
        ISqlUtil SqlUtil { get; }


        /// <summary>
        /// 此事务是否已经被 lock ，对 sqlite 数据库进行写操作前需要调用 Lock ，写操作完毕调用 unlock ，
        /// 否则数据库连接将挂起，服务器将被彻底悬停
        /// </summary>
        Boolean Locked { get; }

        /// <summary>
        /// Call Lock before a write and UnLock after it, as described for Locked.
        /// </summary>
        void Lock();
        /// <summary>
        /// Releases the lock taken by Lock.
        /// </summary>
        void UnLock();

        /// <summary>
        /// 是否已 Begin ，且未 Commit 或 Rollback
        /// </summary>
        Boolean InTransaction { get; }
    }
}
