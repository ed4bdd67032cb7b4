/*
 * Collects inserts, updates and deletes of domain objects as tasks and runs them inside one
 * transaction, which is begun only when the first database operation needs it. Direct calls such
 * as Insert, Update, Delete and Load push a fresh task queue, add their work, then pop, which runs
 * that inner queue at once and restores the outer one. The Add methods only enqueue, and the work
 * runs at ExecuteTasks, Go or Commit. Commit runs Go, commits the transaction and only then hands
 * recorded notifications on. Raw SQL and DQuery writes evict affected results from Dmo.InterCache,
 * and RequireTransaction refuses database work while the transaction reports itself locked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.EnterpriseServices.DomainObjects2.Notification;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;
using Rallevex.Utils.Collections;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2 {
    internal sealed class DmoSession : IDmoSessionWithTransaction, IDmoSessionService, IMultiDbEnabled {
        private readonly Database mDatabase;
        /// <summary>
        /// Collections registered through AttachDmoCollection. Go queues their pending deletes,
        /// inserts and updates, runs them, and then calls AcceptChanges on each one.
        /// </summary>
        private readonly IList<DmoCollectionBase> mAttachedCollections = new LazyList<DmoCollectionBase, List<DmoCollectionBase>>();


        /// <summary>
        /// Holds the outer queues while Push has swapped in a fresh one, innermost on top.
        /// </summary>
        private readonly Stack<TaskQueue> mLastTaskQueues = new Stack<TaskQueue>();

        /// <summary>
        /// The queue that AddTask writes to. Push replaces it, Pop restores it, and Rollback swaps
        /// in an empty one, discarding whatever was pending.
        /// </summary>
        public TaskQueue mCurrentTaskQueue = new TaskQueue();
        private readonly IDmoTransaction mTransaction;
        /// <summary>
        /// Notification records added by the Notify methods. They are played and cleared only after
        /// a successful Commit, and Rollback clears them unplayed.
        /// </summary>
        private readonly IList<NotificationRec> mNotifies = new List<NotificationRec>(0);
        /// <summary>
        /// Values keyed by Guid and exposed through TriggerContextValues. They live as long as the
        /// session and are never cleared here.
        /// </summary>
        private readonly IDictionary<Guid, object> mTriggerContextValues = new Dictionary<Guid, object>();
        /// <summary>
        /// Only the transaction argument is checked; db is stored as given and handed out by
        /// Database.
        /// </summary>
        public DmoSession(IDmoTransaction transaction, Database db) {
            PCheck.IsNotNullA(transaction, "transaction");
            TraceLog.NewLine(this, "New");
            mTransaction = transaction;
            mDatabase = db;
        }

        public Database Database {
            get { return mDatabase; }
        }

        /// <summary>
        /// Every database operation in this class goes through here first, so the session opens no
        /// transaction until it actually touches the database. A locked transaction throws before
        /// anything is begun or executed.
        /// </summary>
        private void RequireTransaction() {
            if (Transaction.Locked) {
                throw new DmoException("必须关闭打开的ObjectReader才能执行数据库操作");
            }
            if (!Transaction.InTransaction) {
                Transaction.Begin();
            }
        }

        /// <summary>
        /// The load runs inside ExecuteDirect, so any tasks DmoBroker.Load queues land on the
        /// pushed queue and are executed before the result is returned. The option argument is not
        /// passed on.
        /// </summary>
        public object Load(IDmoIdentity id, LoadOption option) {
            object result = null;
            ExecuteDirect(() => result = DmoBroker.Load(this, id));
            return result;
        }
        public object Load(IDmoIdentity id) {
            return Load(id, LoadOption.None);
        }

        /// <summary>
        /// Only enqueues on the current queue. Nothing reaches the database until ExecuteTasks, Go
        /// or Commit runs the queue.
        /// </summary>
        public void AddNew(object dmoObject) {
            AddTask(DmoInfo.Get(dmoObject).CreateInserter(dmoObject));
        }

        public void AddDelete(object dmoObject) {
            AddTask(DmoInfo.Get(dmoObject).CreateDeleter(dmoObject));
        }
        public void AddDelete(IDmoIdentity id) {
            AddTask(DmoInfo.Get(id.DmoClass).CreateDeleter(id));
        }
        public void AddUpdate(object dmoObject) {
            AddTask(DmoInfo.Get(dmoObject).CreateUpdater(dmoObject));
        }

        public void AttachDmoCollection(DmoCollectionBase collection) {
            // The same collection cannot be attached twice; a second attach fails this assertion
            // instead of adding a duplicate.
            PCheck.Assert(!mAttachedCollections.Contains(collection), "DmoCollection已经在Session中了，不能重复AttachDmoCollection");
            mAttachedCollections.Add(collection);
        }

        public void Dispose() {
            TraceLog.NewLine(this, "Dispose");
            Transaction.Dispose();
        }

        /// <summary>
        /// RequireTransaction comes before Push, so a locked transaction throws without changing
        /// the queue stack. Because Pop is in finally, the outer queue is restored even when func
        /// throws, and tasks queued before the throw are still executed.
        /// </summary>
        private void ExecuteDirect(Action func) {
            RequireTransaction();
            Push();
            try {
                func();
            }
            finally {
                Pop();
            }
        }

        /// <summary>
        /// The task factory runs inside the pushed scope. Example: Insert(obj) begins the
        /// transaction if needed, pushes, enqueues the inserter on the new queue, and Pop executes
        /// just that inserter; tasks already on the outer queue stay pending.
        /// </summary>
        private void ExecuteDirect(Func<IDmoTask> func) {
            ExecuteDirect(() => AddTask(func()));
        }

        public void Insert(object dmoObject) {
            ExecuteDirect(() => DmoInfo.Get(dmoObject).CreateInserter(dmoObject));
        }

        public void Update(object dmoObject) {
            ExecuteDirect(() => DmoInfo.Get(dmoObject).CreateUpdater(dmoObject));
        }

        public void Delete(object dmoObject) {
            ExecuteDirect(() => DmoInfo.Get(dmoObject).CreateDeleter(dmoObject));
        }

        public void Delete(IDmoIdentity id) {
		    ExecuteDirect(() => DmoInfo.Get(id.DmoClass).CreateDeleter(id));
        }

        /// <summary>
        /// Go runs first so pending tasks belong to the committed work. Notifications are played
        /// only once Transaction.Commit returns; if it throws, they stay in mNotifies.
        /// </summary>
        public void Commit() {
            TraceLog.NewLine(this, "Commit");
            Go();
            Transaction.Commit();
            PlayNotifications();
        }

        /// <summary>
        /// Recorded notices and queued tasks are dropped here; they describe changes the rollback
        /// undid. Results cached in the transaction may come from those changes, so every cached
        /// result is evicted.
        /// </summary>
        public void Rollback() {
            TraceLog.NewLine(this, "Rollback");
            Transaction.Rollback();
            Dmo.InterCache.InvalidAll();
            // no need to play notifications
            mNotifies.Clear();
            mCurrentTaskQueue = new TaskQueue();
        }

        /// <summary>
        /// Raw SQL can touch any table, so the whole cache is evicted afterwards. Tasks still on
        /// the queue are not executed first.
        /// </summary>
        public void ExecuteSqlNonQuery(string sql) {
            RequireTransaction();
            Transaction.SqlUtil.ExecuteNonQuery(sql);
            Dmo.InterCache.InvalidAll();
        }

        public void ExecuteSqlNonQuery(string sql, string paramList, params object[] sqlParmas) {
            RequireTransaction();
            Transaction.SqlUtil.ExecuteNonQuery(sql, paramList, sqlParmas);
            Dmo.InterCache.InvalidAll();
        }

        public void ExecuteSqlNonQuery(SqlExecutor sql) {
            PCheck.IsNotNullA(sql, "sql");
            RequireTransaction();
            sql.ExecuteNonQuery(Transaction.SqlUtil);
            Dmo.InterCache.InvalidAll();
        }

        /// <summary>
        /// Unlike the non-query overloads, the scalar overloads leave the cache untouched.
        /// </summary>
        public object ExecuteSqlScalar(string sql) {
            RequireTransaction();
            return Transaction.SqlUtil.ExecuteScalar(sql);
        }

        public object ExecuteSqlScalar(string sql, string paramList, params object[] sqlParmas) {
            RequireTransaction();
            return Transaction.SqlUtil.ExecuteScalar(sql, paramList, sqlParmas);
        }

        public object ExecuteSqlScalar(SqlExecutor sql) {
            PCheck.IsNotNullA(sql, "sql");
            RequireTransaction();
            return sql.ExecuteScaler(Transaction.SqlUtil);
        }

        /// <summary>
        /// The cast requires SqlUtil to implement IMultiDbEnabled; otherwise it throws
        /// InvalidCastException. DbProvider relies on the same cast.
        /// </summary>
        public DbmsType DBMS {
            get { return ((IMultiDbEnabled)Transaction.SqlUtil).DBMS; }
        }

        public DbProviderType DbProvider {
            get { return ((IMultiDbEnabled)Transaction.SqlUtil).DbProvider; }
        }

        private TaskQueue CurrentTaskQueue {
            get { return mCurrentTaskQueue; }
        }

        /// <summary>
        /// Tasks added without a priority go in at TaskPriority.Normal.
        /// </summary>
        public void AddTask(IDmoTask task) {
            CurrentTaskQueue.Enqueue(task, TaskPriority.Normal);
        }

        public void AddTask(IDmoTask task, TaskPriority priority)
        {
            CurrentTaskQueue.Enqueue(task, priority);
        }
        /// <summary>
        /// Each Push must be matched by a Pop. Pop on an empty stack throws
        /// InvalidOperationException.
        /// </summary>
        public void Push() {
            mLastTaskQueues.Push(CurrentTaskQueue);
            mCurrentTaskQueue = new TaskQueue();
        }
        /// <summary>
        /// Executes the inner queue first, then restores the queue saved by the matching Push.
        /// </summary>
        public void Pop() {
            ExecuteTasks();
            mCurrentTaskQueue = mLastTaskQueues.Pop();
        }


        public IDmoTransaction Transaction {
            get { return mTransaction; }
        }

        public IDictionary<Guid, object> TriggerContextValues {
            get { return mTriggerContextValues; }
        }
        /// <summary>
        /// An empty queue returns without calling RequireTransaction, so flushing nothing neither
        /// begins a transaction nor throws while the transaction is locked.
        /// </summary>
        public void ExecuteTasks() {
            if (!CurrentTaskQueue.IsEmpty) {
                RequireTransaction();
                CurrentTaskQueue.Execute(this);
            }
        }

        public bool InTransaction {
            get { return Transaction.InTransaction; }
        }
        public IDQDataReader ExecuteReader(DQueryDom dquery) {
            PCheck.IsNotNullA(dquery, "dquery");
            RequireTransaction();
            return new DQDataReader(this, dquery);
        }

        public IEnumerable ExecuteReader(DmoQuery query) {
            RequireTransaction();
            // Details are loaded by queries of their own, which cannot run while the reader holds
            // the connection, so a class with one-to-many fields is read whole first.
            if (DmoInfo.Get(query.RootType).OneToManyFields.Any())
                return ExecuteList(query);
            return new DmoObjectReader(this, query, false);
        }
        private IEnumerable<object> CreateInterDQReader(DmoQuery query) {
            RequireTransaction();
            return new DmoObjectReader(this, query, true);
        }

        /// <summary>
        /// The result is fetched through Dmo.InterCache with DoExecuteScalar as the loader. The
        /// invalidation calls in this class are what evict such cached results after writes.
        /// </summary>
        public object ExecuteScalar(DQueryDom dquery) {
            return Dmo.InterCache.Get(dquery, DoExecuteScalar, this);
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the query yields no row. The
        /// reader is disposed by the using block either way.
        /// </summary>
        private object DoExecuteScalar(DQueryDom dquery) {
            using (IDQDataReader reader = ExecuteReader(dquery)) {
                if (reader.Read()) {
                    return reader[0];
                }
                else {
                    return null;
                }
            }
        }

        /// <summary>
        /// FirstOrDefault finishes with the reader before ExecuteTasks runs, so tasks queued while
        /// the object was materialized execute only after the reader is done.
        /// </summary>
        public object ExecuteScalar(DmoQuery query) {
            object result = CreateInterDQReader(query).FirstOrDefault();
            ExecuteTasks();
            return result;
        }

        public IList ExecuteList(DmoQuery query) {
            ArrayList result = new ArrayList();
            Fill(result, query);
            return result;
        }
        /// <summary>
        /// An IDmoList receives each object through AddLoaded, and any other list through Add. In
        /// both paths the queued tasks run only after the whole enumeration has finished.
        /// </summary>
        public void Fill(IList list, DmoQuery query) {
            IDmoList dmoList = list as IDmoList;
            if (dmoList != null)
                FillDmoList(dmoList, query);
            else {
                foreach (object obj in CreateInterDQReader(query))
                    list.Add(obj);
                ExecuteTasks();
            }
        }

        private void FillDmoList(IDmoList dmolist, DmoQuery query)
        {
            foreach (object obj in CreateInterDQReader(query))
                dmolist.AddLoaded(obj);
            ExecuteTasks();
        }

        /// <summary>
        /// Neither private overload calls RequireTransaction; each public caller does that first.
        /// </summary>
        private void ExecuteNonQuery(ISqlDom dom) {
            SqlDom.Build(dom, Transaction.SqlUtil)
                .ExecuteNonQuery(Transaction.SqlUtil);
        }
        private void ExecuteNonQuery(SqlExecutor sql) {
            sql.ExecuteNonQuery(Transaction.SqlUtil);
        }

        /// <summary>
        /// Only the types the From clause's query hash depends on are evicted. When the From clause
        /// yields no hash, no cache entry is evicted.
        /// </summary>
        public void ExecuteNonQuery(DQDeleteDom dom) {
            RequireTransaction();
            ExecuteNonQuery(DQuerySqlVisitor.Build(dom));
            InvalidCacheByFrom(dom.From);
        }

        public void ExecuteNonQuery(DQUpdateDom dom) {
            RequireTransaction();
            ExecuteNonQuery(dom.Build());
            InvalidCacheByFrom(dom.From);
        }

        private static void InvalidCacheByFrom(DQFromDom from) {
            foreach (ITypeDesc type in GetDepends(from)) {
                Dmo.InterCache.Invalid(type);
            }
        }

        private static IEnumerable<ITypeDesc> GetDepends(DQFromDom from) {
            DQueryDomHash hash;
            if (from.TryGetQueryHash(out hash)) {
                return hash.GetDepends();
            }
            else {
                return Enumerable.Empty<ITypeDesc>();
            }
        }

        /// <summary>
        /// Only the cache entries of the inserted class are evicted.
        /// </summary>
        public void ExecuteNonQuery(DQInsertSelectDom dom) {
            RequireTransaction();
            ExecuteNonQuery(dom.Build());
            Dmo.InterCache.Invalid(dom.DmoClass);
        }

        /// <summary>
        /// Changes are queued, executed, then accepted, in that order. If ExecuteTasks throws,
        /// AcceptChanges is skipped and the collections keep their pending changes.
        /// </summary>
        public void Go() {
            mAttachedCollections.EForEach(EnqueueContainer);
            ExecuteTasks();
            mAttachedCollections.EForEach(x => ((IDmoContainer)x).AcceptChanges());
        }

        /// <summary>
        /// Base for the fallback tasks. Insert and Update create and execute an inserter or updater
        /// immediately against the given session, without queuing it.
        /// </summary>
        private abstract class TaskBase {
            protected readonly object mDmoObject;
            protected TaskBase(object dmoObject) {
                mDmoObject = dmoObject;
            }
            protected void Update(IDmoSessionService session) {
                DmoInfo.Get(mDmoObject).CreateUpdater(mDmoObject).Execute(session);
            }
            protected void Insert(IDmoSessionService session) {
                DmoInfo.Get(mDmoObject).CreateInserter(mDmoObject).Execute(session);
            }
        }

        /// <summary>
        /// Tries an insert first. Only a unique-key violation falls back to an update; every other
        /// SqlUtilException is rethrown unchanged.
        /// </summary>
        private sealed class InsertOrUpdateTask : TaskBase, IDmoTask {
            public InsertOrUpdateTask(object dmoObject) : base(dmoObject) {}
            public void Execute(IDmoSessionService session) {
                try {
                    Insert(session);
                }
                catch (SqlUtilException ex) {
                    if (ex.DbError == SqlUtilError.UniqueKeyViolation) {
                        Update(session);
                    }
                    else {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Tries an update first and inserts when the update throws OptimizerLockException. Any
        /// other exception propagates.
        /// </summary>
        private sealed class UpdateOrInsertTask : TaskBase, IDmoTask {
            public UpdateOrInsertTask(object dmoObject) : base(dmoObject) { }
            public void Execute(IDmoSessionService session) {
                try {
                    Update(session);
                }
                catch (OptimizerLockException) {
                    Insert(session);
                }
            }
        }

        public void AddInsertOrUpdate(object dmoObject) {
            AddTask(new InsertOrUpdateTask(dmoObject));
        }
        public void AddUpdateOrInsert(object dmoObject) {
            AddTask(new UpdateOrInsertTask(dmoObject));
        }

        /// <summary>
        /// Only records the notice; it is published later by PlayNotifications after Commit.
        /// </summary>
        private void Notify(NotificationRec notify) {
            mNotifies.Add(notify);
        }

        private void PlayNotifications() {
            mNotifies.EForEach(DmoNotification.SaveNotify);
            mNotifies.Clear();
        }

        /// <summary>
        /// Every notify method passes default(DateTime) as the record's time.
        /// </summary>
        public void NotifyLostSync(Type dmoClass) {
            Notify(new NotificationRec(OpTypes.LostSync, dmoClass, default(DateTime)));
        }
        public void NotifyInsert(object dmoObject) {
            Notify(new NotificationRec(OpTypes.Insert, dmoObject, default(DateTime)));
        }
        public void NotifyUpdate(object dmoObject) {
            Notify(new NotificationRec(OpTypes.Update, dmoObject, default(DateTime)));
        }
        public void NotifyDelete(object dmoObject) {
            Notify(new NotificationRec(OpTypes.Delete, dmoObject, default(DateTime)));
        }

        /// <summary>
        /// A container's changes are enqueued as deletes by object, deletes by identity, inserts,
        /// then updates, all at Normal priority.
        /// </summary>
        private void EnqueueContainer(IDmoContainer container) {
            foreach (object deleted in container.GetDeletedObjects()) {
                AddTask(DmoInfo.Get(deleted).CreateDeleter(deleted));
            }
            foreach (IDmoIdentity id in container.GetDeletedByIDs()) {
                AddTask(DmoInfo.Get(id.DmoClass).CreateDeleter(id));
            }
            foreach (object newObj in container.GetNewObjects()) {
                AddTask(DmoInfo.Get(newObj).CreateInserter(newObj));
            }
            foreach (object modified in container.GetModifedObjects()) {
                AddTask(DmoInfo.Get(modified).CreateUpdater(modified));
            }
        }
    }
}
