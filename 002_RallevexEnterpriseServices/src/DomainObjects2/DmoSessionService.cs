/*
 * Gathers what a session's work needs: its transaction, database, trigger context values and a
 * task queue. Tasks are queued with AddTask, optionally with a priority, and ExecuteTasks runs
 * them, passing this service in. DBMS and provider are read from the transaction's SqlUtil, which
 * must implement IMultiDbEnabled or the cast throws. Dispose disposes only the transaction.
 */
using System;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.DomainObjects2.Tasks;
using Rallevex.Utils;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    // 一个会话服务所有的任务集中处理
    // 属于该事务的对象的生命周期
    internal sealed class DmoSessionService : IDmoSessionService
    {
        private readonly IDmoTransaction mTransaction;

        private readonly Database mDatabase;

        private readonly IDictionary<Guid, object> mTriggerContextValues;

        #region 实现 IDmoSessionService

        /// <summary>
        /// Stores the given references as-is, without null checks.
        /// </summary>
        public DmoSessionService(IDmoTransaction transaction, Database db, IDictionary<Guid, object> triggerContext)
        {
            mTransaction = transaction;
            mDatabase = db;
            mTriggerContextValues = triggerContext;
        }

        public Database Database
        {
            get { return mDatabase; }
        }

        /// <summary>
        /// Receives tasks from both AddTask overloads; emptied only through ExecuteTasks.
        /// </summary>
        private readonly TaskQueue mTaskQueue = new TaskQueue();

        public void AddTask(IDmoTask task)
        {
            mTaskQueue.Enqueue(task);
        }

        public void AddTask(IDmoTask task, TaskPriority priority)
        {
            mTaskQueue.Enqueue(task, priority);
        }

        #endregion

        #region IDmoSessionService 成员

        public IDmoTransaction Transaction
        {
            get { return mTransaction; }
        }

        public DbmsType DBMS
        {
            // Cast fails with InvalidCastException if SqlUtil is not IMultiDbEnabled; the same
            // holds for DbProvider.
            get { return ((IMultiDbEnabled) Transaction.SqlUtil).DBMS; }
        }

        public DbProviderType DbProvider
        {
            get { return ((IMultiDbEnabled) Transaction.SqlUtil).DbProvider; }
        }

        #endregion

        /// <summary>
        /// 由调用者简历的transaction负责提交,dispose完成后内容自动清空
        /// <para>
        /// 该方法实际由 DmoSession 内部调用
        /// </para>
        /// </summary>
        public void ExecuteTasks()
        {
            // The queue gets this service as context, so tasks can reach the transaction and queue
            // further tasks.
            mTaskQueue.Execute(this);
        }

        /// <summary>
        /// SqlExecutor objects keyed by arbitrary objects, exposed directly through SqlStore.
        /// </summary>
        private readonly Dictionary<object, SqlExecutor> mSqlStore = new Dictionary<object, SqlExecutor>();

        /// <summary>
        /// 用于回收PersistentControl和PersistentCollectiron增加删除更新时候所执行
        /// sql语句
        /// </summary>
        public IDictionary<object, SqlExecutor> SqlStore
        {
            get { return mSqlStore; }
        }

        public void Dispose()
        {
            // Only the transaction is disposed; the task queue and SqlStore are left as they are.
            Transaction.Dispose();
        }

        public IDictionary<Guid, object> TriggerContextValues
        {
            get { return mTriggerContextValues; }
        }
    }
}
