/*
 * Represents one configured database: it holds the settings, opens sessions over new transactions,
 * and keeps one prototype SqlExecutor per DmoInfo for each of load, delete, insert and update.
 * When a session belongs to a Database, the static Get*Sql methods hand it a Clone of the
 * prototype. When it does not, as with sessions opened on a caller's ISqlUtil, they build a new
 * executor. GetKey names the server and database behind a session's connection.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using Rallevex.Utils;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    public sealed class Database
    {
        private readonly IDmoSettings mDmoSettings;
        /// <summary>
        /// Prototype caches filled lazily by the Get*SqlProto methods. Under contention GetOrAdd
        /// may run a factory more than once, but it keeps one result per DmoInfo.
        /// </summary>
        private readonly ConcurrentDictionary<DmoInfo, SqlExecutor> LoadSqlProto = new ConcurrentDictionary<DmoInfo, SqlExecutor>();
        private readonly ConcurrentDictionary<DmoInfo, SqlExecutor> DeleteSqlProto = new ConcurrentDictionary<DmoInfo, SqlExecutor>();
        private readonly ConcurrentDictionary<DmoInfo, SqlExecutor> InsertSqlProto = new ConcurrentDictionary<DmoInfo, SqlExecutor>();
        private readonly ConcurrentDictionary<DmoInfo, SqlExecutor> UpdateSqlProto = new ConcurrentDictionary<DmoInfo, SqlExecutor>();
        
        internal Database(IDmoSettings dmoSettings)
        {
            PCheck.IsNotNullA(dmoSettings, "dmoSettings");
            mDmoSettings = dmoSettings;
        }

        internal IDmoTransaction NewTransaction()
        {
            return NewTransaction(SessionBehaviors.None, IsolationLevel.ReadCommitted);
        }

        private IDmoTransaction NewTransaction(SessionBehaviors behaviors, IsolationLevel iso)
        {
            return NewTransaction(mDmoSettings.CreateSqlUtil, behaviors, iso);
        }

        /// <summary>
        /// DisableDispose selects TempDbDmoTransaction, otherwise SqlUtilTransaction. NoTransaction
        /// then wraps whichever was chosen, so both flags can apply together.
        /// </summary>
        private static IDmoTransaction NewTransaction(Func<ISqlUtil> creator, SessionBehaviors behaviors, IsolationLevel iso)
        {
            IDmoTransaction tr = (behaviors & SessionBehaviors.DisableDispose) != 0
                ? (IDmoTransaction)new TempDbDmoTransaction(creator, iso)
                : new SqlUtilTransaction(creator, iso);
            if ((behaviors & SessionBehaviors.NoTransaction) != 0)
                tr = new DmoTransactionWithoutTransaction(tr);
            return tr;
        }

        /// <summary>
        /// Sessions opened here carry this Database, so they draw on its prototype caches.
        /// </summary>
        internal IDmoSessionWithTransaction NewSession(SessionBehaviors behaviors, IsolationLevel iso)
        {
            return new DmoSession(NewTransaction(behaviors, iso), this);
        }

        internal static IDmoSessionWithTransaction NewSession(ISqlUtil sqlUtil, SessionBehaviors behaviors)
        {
            // The creator returns the same ISqlUtil on every call, and the session has no
            // Database.
            return new DmoSession(NewTransaction(() => sqlUtil, behaviors, IsolationLevel.ReadCommitted), null);
        }

        private SqlExecutor GetUpdateSqlProto(DmoInfo dmoInfo)
        {
            return UpdateSqlProto.GetOrAdd(dmoInfo, x => CreateUpdateSql(x, mDmoSettings));
        }

        private SqlExecutor GetDeleteSqlProto(DmoInfo dmoInfo)
        {
            return DeleteSqlProto.GetOrAdd(dmoInfo, x => CreateDeleteSql(x, mDmoSettings));
        }

        private SqlExecutor GetLoadSqlProto(DmoInfo dmoInfo)
        {
            return LoadSqlProto.GetOrAdd(dmoInfo, x => CreateLoadSql(x, mDmoSettings));
        }

        private SqlExecutor GetInsertSqlProto(DmoInfo dmoInfo)
        {
            return InsertSqlProto.GetOrAdd(dmoInfo, x => CreateInsertSql(x, mDmoSettings));
        }

        /// <summary>
        /// Only the load executor is built with the database settings; the delete, insert and
        /// update creators ignore db.
        /// </summary>
        private static SqlExecutor CreateLoadSql(DmoInfo dmoInfo, IMultiDbEnabled db)
        {
            return dmoInfo.SqlCreator.CreateLoad(db);
        }

        private static SqlExecutor CreateDeleteSql(DmoInfo dmoInfo, IMultiDbEnabled db)
        {
            return dmoInfo.SqlCreator.CreateDelete();
        }

        private static SqlExecutor CreateInsertSql(DmoInfo dmoInfo, IMultiDbEnabled db)
        {
            return dmoInfo.SqlCreator.CreateInsert();
        }   

        private static SqlExecutor CreateUpdateSql(DmoInfo dmoInfo, IMultiDbEnabled db)
        {
            return dmoInfo.SqlCreator.CreateUpdate();
        }

        internal static SqlExecutor GetLoadSql(IDmoSessionService session, DmoInfo dmoInfo)
        {
            // The session's Database decides the source. Without one, the session itself is passed
            // as the IMultiDbEnabled.
            if (session.Database != null)
                return session.Database.GetLoadSqlProto(dmoInfo).Clone();
            return CreateLoadSql(dmoInfo, session);
        }

        internal static SqlExecutor GetDeleteSql(IDmoSessionService session, DmoInfo dmoInfo)
        {
            if (session.Database != null)
                return session.Database.GetDeleteSqlProto(dmoInfo).Clone();
            return CreateDeleteSql(dmoInfo, session);
        }

        internal static SqlExecutor GetInsertSql (IDmoSessionService session, DmoInfo dmoInfo)
        {
            if (session.Database != null)
                return session.Database.GetInsertSqlProto(dmoInfo).Clone();
            return CreateInsertSql(dmoInfo, session);
        }

        internal static SqlExecutor GetUpdateSql(IDmoSessionService session, DmoInfo dmoInfo)
        {
            if (session.Database != null)
                return session.Database.GetUpdateSqlProto(dmoInfo).Clone();
            return CreateUpdateSql(dmoInfo, session);
        }

        /// <summary>
        /// The server and database that the session's connection reaches, however the session was
        /// opened: one entity-key counter and one cache scope each.
        /// </summary>
        internal static string GetKey(IDmoSessionService session)
        {
            ISqlUtil sqlUtil = session.Transaction.SqlUtil;
            // Reads the public Connection property by reflection from the runtime type of the
            // transaction's SqlUtil, so that type must expose such a property holding a
            // DbConnection.
            DbConnection con = (DbConnection)sqlUtil.GetType().GetProperty("Connection").GetValue(sqlUtil);
            // For example, a DataSource of srv1 and a Database of sales give "srv1/sales".
            return con.DataSource + "/" + con.Database;
        }
    }   
}
