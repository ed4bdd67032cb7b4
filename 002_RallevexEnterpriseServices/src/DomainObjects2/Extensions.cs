/*
 * Queues database work on a session service and provides ServiceSession, an IDmoSession that
 * routes deferred operations to the service's task queue. Immediate reads, writes and raw SQL pass
 * to a wrapped session instead. EnqueueContainer turns a container's pending changes into delete,
 * insert and update tasks built by each object's DmoInfo. Commit, Rollback and Dispose on the
 * wrapper do nothing, so disposing the wrapper leaves the wrapped session untouched.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Rallevex.EnterpriseServices.DomainObjects2.ObjectTransactions;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.Utils;
using Rallevex.EnterpriseServices.SqlDoms;
using Object = System.Object;
using System.Collections;
using System.Data;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;
using System.Diagnostics;
using Rallevex.EnterpriseServices.DomainObjects2.Tasks;
using Rallevex.EnterpriseServices.DomainObjects2.DmoInfos;
using Guid = System.Guid;
using Rallevex.Utils.Threading;

#endregion

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    /// <summary>
    /// Extension methods on IDmoSessionService that queue tasks rather than run them.
    /// </summary>
    internal static class Extensions
    {
        #region IDmoSessionService Members

        /// <summary>
        /// Tasks are queued in a fixed order: deletes of loaded objects, deletes by ID, inserts of
        /// new objects, then updates of modified ones.
        /// </summary>
        public static void EnqueueContainer(this IDmoSessionService service, IDmoContainer container)
        {
            foreach (object dmoObj in container.GetDeletedObjects())
            {
                service.AddTask(DmoInfo.Get(dmoObj).CreateDeleter(dmoObj));
            }

            foreach (IDmoIdentity id in container.GetDeletedByIDs())
            {
                // By-ID deletes look up DmoInfo from the identity's class, because only an
                // identity is available, not an object.
                service.AddTask(DmoInfo.Get(id.DmoClass).CreateDeleter(id));
            }

            foreach (object dmoObj in container.GetNewObjects())
            {
                service.AddTask(DmoInfo.Get(dmoObj).CreateInserter(dmoObj));
            }

            foreach (object dmoObj in container.GetModifedObjects())
            {
                service.AddTask(DmoInfo.Get(dmoObj).CreateUpdater(dmoObj));
            }
        }

        #endregion

        #region IDmoSession Members

        public static void EnqueueInsertOrUpdate(this IDmoSessionService service, object dmoObject)
        {
            // The choice between insert and update is made when the task runs, not when it is
            // queued.
            service.AddTask(new InsertOrUpdateTask(dmoObject));
        }

        public static void EnqueueUpdateOrInsert(this IDmoSessionService service, object dmoObject)
        {
            service.AddTask(new UpdateOrInsertTask(dmoObject));
        }


        #endregion
    }

    /// <summary>
    /// Pairs a service, which receives queued tasks and change notifications, with a session that
    /// executes requests at once.
    /// </summary>
    internal sealed class ServiceSession : IDmoSession
    {
        /// <summary>
        /// Receives queued tasks, notifications and the transaction query.
        /// </summary>
        private readonly IDmoSessionService mService;
        /// <summary>
        /// Handles everything that runs immediately.
        /// </summary>
        private readonly IDmoSession mSession;

        public ServiceSession(IDmoSessionService service, IDmoSession session)
        {
            mService = service;
            mSession = session;
        }

        #region IDmoSession Members

        /// <summary>
        /// Loads are not queued; they go straight to the wrapped session.
        /// </summary>
        public object Load(IDmoIdentity id, LoadOption option)
        {
            return mSession.Load(id, option);
        }

        public void AddNew(object dmoObject)
        {
            // AddNew, AddDelete and AddUpdate only queue a task on the service instead of calling
            // the wrapped session.
            mService.AddTask(DmoInfo.Get(dmoObject).CreateInserter(dmoObject));
        }

        public void AddDelete(object dmoObject)
        {
            mService.AddTask(DmoInfo.Get(dmoObject).CreateDeleter(dmoObject));
        }

        public void AddDelete(IDmoIdentity id)
        {
            mService.AddTask(DmoInfo.Get(id.DmoClass).CreateDeleter(id));
        }

        public void AddUpdate(object dmoObject)
        {
            mService.AddTask(DmoInfo.Get(dmoObject).CreateUpdater(dmoObject));
        }

        public void AttachDmoCollection(DmoCollectionBase collection)
        {
            // The collection's deleted, new and modified items are queued through
            // EnqueueContainer.
            mService.EnqueueContainer(collection);
        }

        public bool InTransaction
        {
            // Transaction state comes from the service, not from the wrapped session.
            get { return mService.Transaction.InTransaction; }
        }

        public IDQDataReader ExecuteReader(DQueryDom dquery)
        {
            // Query execution is immediate and goes to the wrapped session.
            return mSession.ExecuteReader(dquery);
        }

        public object ExecuteScalar(DQueryDom dquery)
        {
            return mSession.ExecuteScalar(dquery);
        }

        /// <summary>
        /// Unlike the Add methods, Insert, Update and Delete go directly to the wrapped session.
        /// </summary>
        public void Insert(object dmoObject)
        {
            mSession.Insert(dmoObject);
        }

        public object Load(IDmoIdentity id)
        {
            return mSession.Load(id);
        }

        public void Update(object dmoObject)
        {
            mSession.Update(dmoObject);
        }

        public void Delete(object dmoObject)
        {
            mSession.Delete(dmoObject);
        }

        public void Delete(IDmoIdentity id)
        {
            mSession.Delete(id);
        }

        public object ExecuteScalar(DmoQuery query)
        {
            return mSession.ExecuteScalar(query);
        }

        public IEnumerable ExecuteReader(DmoQuery query)
        {
            return mSession.ExecuteReader(query);
        }

        public IList ExecuteList(DmoQuery query)
        {
            return mSession.ExecuteList(query);
        }

        public void Fill(IList list, DmoQuery query)
        {
            mSession.Fill(list, query);
        }

        public void ExecuteNonQuery(DQDeleteDom dom)
        {
            mSession.ExecuteNonQuery(dom);
        }

        public void ExecuteNonQuery(DQUpdateDom dom)
        {
            mSession.ExecuteNonQuery(dom);
        }

        public void ExecuteNonQuery(DQInsertSelectDom dom)
        {
            mSession.ExecuteNonQuery(dom);
        }

        /// <summary>
        /// Does nothing here; commit and rollback are not forwarded to the wrapped session.
        /// </summary>
        public void Commit()
        {
        }

        public void Rollback()
        {
        }

        /// <summary>
        /// Raw SQL is passed through unchanged to the wrapped session.
        /// </summary>
        public void ExecuteSqlNonQuery(string sql)
        {
            mSession.ExecuteSqlNonQuery(sql);
        }

        public void ExecuteSqlNonQuery(string sql, string paramList, params object[] sqlParmas)
        {
            mSession.ExecuteSqlNonQuery(sql, paramList, sqlParmas);
        }

        public void ExecuteSqlNonQuery(SqlExecutor sql)
        {
            mSession.ExecuteSqlNonQuery(sql);
        }

        public object ExecuteSqlScalar(string sql)
        {
            return mSession.ExecuteSqlScalar(sql);
        }

        public object ExecuteSqlScalar(string sql, string paramList, params object[] sqlParmas)
        {
            return mSession.ExecuteSqlScalar(sql, paramList, sqlParmas);
        }

        public object ExecuteSqlScalar(SqlExecutor sql)
        {
            return mSession.ExecuteSqlScalar(sql);
        }

        /// <summary>
        /// The database kind and provider reflect the wrapped session.
        /// </summary>
        public DbmsType DBMS
        {
            get { return mSession.DBMS; }
        }

        public DbProviderType DbProvider
        {
            get { return mSession.DbProvider; }
        }

        public void Go()
        {
            mSession.Go();
        }

        public void AddInsertOrUpdate(object dmoObject)
        {
            // Queued as an InsertOrUpdateTask through the service extension. AddUpdateOrInsert
            // below works the same way but tries the operations in the opposite order.
            mService.EnqueueInsertOrUpdate(dmoObject);
        }

        public void AddUpdateOrInsert(object dmoObject)
        {
            mService.EnqueueUpdateOrInsert(dmoObject);
        }

        public void NotifyLostSync(Type dmoClass)
        {
            // Change notifications go to the service, not to the wrapped session.
            mService.NotifyLostSync(dmoClass);
        }

        public void NotifyInsert(object dmoObject)
        {
            mService.NotifyInsert(dmoObject);
        }

        public void NotifyUpdate(object dmoObject)
        {
            mService.NotifyUpdate(dmoObject);
        }

        public void NotifyDelete(object dmoObject)
        {
            mService.NotifyDelete(dmoObject);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Empty, so disposing the wrapper disposes neither the service nor the session.
        /// </summary>
        public void Dispose()
        {

        }


        #endregion
    }

}
