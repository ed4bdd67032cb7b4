/*
 * Caches query results under a text key built from the query, the types it reads and, when a
 * session is given, the database it ran on, and tracks which keys depend on each type so that
 * invalidating a type or marking it not cacheable evicts its entries. Dmo is the static entry
 * point. Init adds databases that NewSession selects with its db argument. The Load overloads open
 * or reuse a session to load one object by identity, and the table methods compare entity classes
 * with the live schema and create or alter tables. Reset, registered on every Init, empties the
 * database list and replaces the cache instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.EnterpriseServices.DomainObjects2.Caching;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.Utils;
using Rallevex.Utils.Caching;
using Rallevex.Utils.Collections;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.Caching
{
    internal sealed class DmoCache : IDmoCache
    {
        /// <summary>
        /// For each type, the cache keys of every stored result whose query read that type. Each
        /// set is locked while it is changed or enumerated, because HashSet is not thread-safe.
        /// </summary>
        private readonly ConcurrentDictionary<ITypeDesc, ISet<string>>
            mTableHash = new ConcurrentDictionary<ITypeDesc, ISet<string>>();

        /// <summary>
        /// Types whose results are never stored; filled by AddNotCacheable.
        /// </summary>
        private readonly HashSet<ITypeDesc> mNotCacheableTypes = new HashSet<ITypeDesc>();

        /// <summary>
        /// Stores the value under the hash text and records that key under each type the query
        /// depends on, so invalidating any one of those types evicts it.
        /// </summary>
        public void Update(DQueryDomHash hash, object value)
        {
            // If any dependency has been marked not cacheable, nothing is stored or recorded.
            if (hash.GetDepends().Any(x => mNotCacheableTypes.Contains(x)))
                return;

            CacheManager.Put(hash.ToString(), value);
            foreach (var dependTo in hash.GetDepends().Select(x => x))
            {
                // GetOrAdd creates a type's key set the first time that type is seen.
                var keys = mTableHash.GetOrAdd(dependTo, _ => new HashSet<string>());
                lock (keys)
                    keys.Add(hash.ToString());
            }
        }

        /// <summary>
        /// Returns a cached result for the query, or computes it with onNotExist and stores it.
        /// </summary>
        public T Get<T>(DQueryDom query, Func<DQueryDom, T> onNotExist, IDmoSessionService session)
        {
            if (!Dmo.CacheEnabled)
                return onNotExist(query);

            DQueryDomHash hash;
            // A query that yields no hash cannot be cached; it is run every time and nothing is
            // stored.
            if (!query.TryGetQueryHash(out hash))
                return onNotExist(query);
            // Each database has its own key, which keeps its results apart.
            if (session != null)
                hash.Append(Database.GetKey(session));

            object val;
            if (TryGet(hash, out val))
                return (T)val;
            // On a miss the result is computed and passed to Update, which may still decline it
            // because of a not-cacheable dependency.
            T t = onNotExist(query);
            Update(hash, t);
            return t;
        }

        /// <summary>
        /// Static lookup and removal by the hash text alone; neither touches the per-type key sets.
        /// </summary>
        public static bool TryGet(DQueryDomHash hash, out object val)
        {
            return CacheManager.TryGet(hash.ToString(), out val);
        } 

        public static void Remove(DQueryDomHash hash)
        {
            CacheManager.Remove(hash.ToString());
        }

        /// <summary>
        /// Evicts every cached result that depends on dmoClass; does nothing while caching is
        /// disabled.
        /// </summary>
        public void Invalid(ITypeDesc dmoClass)
        {
            if (!Dmo.CacheEnabled)
                return;

            DoInvalid(dmoClass);
        }

        private void DoInvalid(ITypeDesc dmoClass)
        {
            ISet<string> hashKeys;
            // The type's key set is detached from the map before its keys are evicted. A key that
            // also depends on other types stays listed in their sets.
            if (mTableHash.TryRemove(dmoClass, out hashKeys))
            {
                lock (hashKeys)
                    hashKeys.EForEach(CacheManager.Remove);
            }
        }

        /// <summary>
        /// Invalidates each type that currently has recorded keys; this is also a no-op while
        /// caching is disabled.
        /// </summary>
        public void InvalidAll()
        {
            if (!Dmo.CacheEnabled)
                return;

            foreach (var t in mTableHash.Keys)
            {
                DoInvalid(t);
            }
        }

        /// <summary>
        /// Marks the type so later Update calls skip any result depending on it, then evicts what
        /// is already cached for it, but only if caching is enabled, since Invalid checks that.
        /// </summary>
        public void AddNotCacheable(ITypeDesc dmoClass)
        {
            mNotCacheableTypes.Add(dmoClass);
            Invalid(dmoClass);
        }
    }
}

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    public static class Dmo
    {
        /// <summary>
        /// The db value used when none is given. NewSession passes any db straight to the mDbs
        /// indexer, and Init returns the result of mDbs.Add.
        /// </summary>
        public const int DefaultDB = 0;

        private static readonly DatabaseCollection mDbs = new DatabaseCollection();
        private static bool mCacheEnabled;
        private static DmoCache mInterCache = new DmoCache();

        /// <summary>
        /// Requires a non-null dmoSetting. Each call registers Reset with ResetUtil again and adds
        /// a new Database.
        /// </summary>
        public static int Init(IDmoSettings dmoSetting)
        {
            PCheck.IsNotNullA(dmoSetting, "dmoSetting");
            ResetUtil.Add(Reset);
            return mDbs.Add(new Database(dmoSetting));
        }
        
        internal static DmoCache InterCache
        {
            get { return mInterCache; }
        }

        public static IDmoCache Cache
        {
            get { return InterCache; }
        }

        public static bool CacheEnabled
        {
            get
            {
                return mCacheEnabled;
            }
            set
            {
                // The order matters here. InvalidAll runs before the flag changes, so entries are
                // evicted only when caching goes from enabled to disabled. When caching is being
                // turned on, InvalidAll returns early because the flag is still off.
                if (mCacheEnabled != value)
                    InterCache.InvalidAll();

                // Each set registers another reset action that turns caching off again.
                ResetUtil.Add(() => mCacheEnabled = false);
                mCacheEnabled = value;
            }
        }

        #region [NewSession & CRUD]
        public static IDmoSessionWithTransaction NewSession(SessionBehaviors behaviors)
        {
            return NewSession(DefaultDB, behaviors, IsolationLevel.ReadCommitted);
        }
        /// <summary>
        /// Uses the Database selected by db. The NoTransaction and DisableDispose flags in
        /// behaviors choose the transaction kind (see Database.NewTransaction).
        /// </summary>
        public static IDmoSessionWithTransaction NewSession(int db = DefaultDB, SessionBehaviors behaviors = SessionBehaviors.None, 
            IsolationLevel iso = IsolationLevel.ReadCommitted)
        {
            return mDbs[db].NewSession(behaviors, iso);
        }

        /// <summary>
        /// Runs on the caller's ISqlUtil with no Database attached, so SQL executors are built per
        /// call instead of being taken from prototype caches. DisableDispose is the default for
        /// this overload.
        /// </summary>
        public static IDmoSessionWithTransaction NewSession(ISqlUtil sqlUtil, SessionBehaviors behaviors = SessionBehaviors.DisableDispose)
        {
            return Database.NewSession(sqlUtil, behaviors);
        }

        /// <summary>
        /// Wraps a new SqlUtil for the connection string, again with no Database attached.
        /// </summary>
        public static IDmoSessionWithTransaction NewSession(string conString)
        {
            return Database.NewSession(new SqlUtil(conString), SessionBehaviors.None);
        }

        public static IObjectTransaction NewObjectTransaction()
        {
            return new ObjectTransaction();
        }

        public static object Load(Type dmoClass, int id)
        {
            return Load(DefaultDB, dmoClass, id);
        }
        public static object Load(int db, Type dmoClass, int id)
        {
            // The session is opened with NoTransaction and disposed on return.
            using (IDmoSessionWithTransaction session = NewSession(db, SessionBehaviors.NoTransaction))
            {
                return Load(session, dmoClass, id);
            }
        }
        public static object Load(IDmoSession session, Type dmoClass, int id, LoadOption option = LoadOption.None)
        {
            PCheck.IsNotNullA(session, "session");
            PCheck.IsNotNullA(session, "session");
            return session.Load(new DmoIdentity(dmoClass, id), option);
        }

        /// <summary>
        /// The sessionless long and Guid overloads use DefaultDB and a transactional session that
        /// is disposed without calling Commit.
        /// </summary>
        public static object Load(Type dmoClass, long id)
        {
            using (IDmoSessionWithTransaction session = NewSession())
            {
                return Load(session, dmoClass, id);
            }
        }

        public static object Load(IDmoSession session, Type dmoClass, long id, LoadOption option = LoadOption.None)
        {
            PCheck.IsNotNullA(session, "session");
            return session.Load(new DmoIdentity(dmoClass, id), option);
        }

        public static object Load(Type dmoClass, Guid id)
        {
            using (IDmoSessionWithTransaction session = NewSession())
            {
                return session.Load(new DmoIdentity(dmoClass, id));
            }
        }

        public static object Load(IDmoSession session, Type dmoClass, Guid id)
        {
            PCheck.IsNotNullA(session, "session");
            return session.Load(new DmoIdentity(dmoClass, id));
        }

        public static object Load(IDmoSession session, EntityKey id)
        {
            // The key object itself is the single ID value, and its EntityClass names the class to
            // load.
            var hash = new PropertyHash(1) { { "ID", id } };
            return session.Load(new DmoIdentity(id.EntityClass, hash));
        }
        
        public static object Load(EntityKey key)
        {
            using (IDmoSessionWithTransaction session = NewSession())
            {
                var obj = Load(session, key);
                // Among the sessionless Load overloads, only this one commits before its session
                // is disposed.
                session.Commit();
                return obj;
            }
        }

        public static void RefreshDependency(object dmoObject, params string[] props)
        {
            // Runs on a DefaultDB session without a transaction.
            using (var session = NewSession(SessionBehaviors.NoTransaction))
            {
                DmoBroker.RefreshDependency(session, dmoObject, props);
            }
        }
        #endregion

        #region [Create or Update Table]
        private static readonly Logger mLogger = new Logger("Dmo");

        /// <summary>
        /// With pretend set, non-empty SQL is only collected. Otherwise the SQL is logged, added to
        /// sqlDump before it runs (so a failing statement still appears in the dump), and then
        /// executed.
        /// </summary>
        private static void ExecuteSql(ISqlUtil sqlUtil, string sql, StringBuilder sqlDump, bool pretend)
        {
            if (pretend)
            {
                if (sql.Length > 0)
                    sqlDump.AppendLine(sql);
            }
            else
            {
                mLogger.Info(sql);
                try
                {
                    sqlDump.AppendLine(sql);
                    sqlUtil.ExecuteNonQuery(sql);
                }
                catch (SqlUtilException e)
                {
                    // Wraps the SqlUtilException with the failing SQL appended to its message and
                    // keeps it as the inner exception.
                    throw new RallevexLibException(e.Message + "\n相关Sql: " + sql, e);
                }
            }
        }

        /// <summary>
        /// Issues a create statement for each class without checking what already exists, and
        /// records nothing.
        /// </summary>
        public static void CreateTables(ISqlUtil sqlUtil, IEnumerable<Type> dmoClasses)
        {
            foreach (Type dmoClass in dmoClasses)
            {
                TableDef tlb = DomainObjectParser.Parse(dmoClass);
                string sql = SqlGenerator.GenCreateTable(tlb, sqlUtil);
                sqlUtil.ExecuteNonQuery(sql);
            }
        }

        public static void UpdateTables(ISqlUtil sqlUtil, IEnumerable<Type> dmoClasses,
            StringBuilder sqlDump = null, bool pretend = false)
        {
            // The current database schema is read on a background task while the classes are
            // parsed on this thread. Result then waits for the task and rethrows any schema-read
            // failure wrapped in an AggregateException.
            var task = Task.Factory.StartNew<Dictionary>(() => DbFactory.GetDictionaryParser(sqlUtil).Parse(sqlUtil));
            NamePairCollection<TableDef> dt = DomainObjectParser.Parse(dmoClasses).Tables;

            Dictionary dbSchema = task.Result;
            task.Dispose();
            UpdateTables(sqlUtil, dbSchema, dt, sqlDump, pretend);
        }

        private static void UpdateTables(ISqlUtil sqlUtil, Dictionary dbSchema, IEnumerable<TableDef> dmoSchema,
            StringBuilder sqlDump = null, bool pretend =false)
        {
            // A null sqlDump is replaced by a throwaway builder so that ExecuteSql can always
            // append to it.
            sqlDump = sqlDump ?? new StringBuilder();
            foreach (TableDef dmoTab in dmoSchema)
            {
                // Tables are matched by physical name: a missing table is created, and an existing
                // one is altered only if GenAlterTable returns non-empty text. For example, with
                // pretend set and one missing table, sqlDump receives that table's create
                // statement and no statement is executed.
                if (!dbSchema.Tables.Contains(dmoTab.PhyName))
                {
                    string sql = SqlGenerator.GenCreateTable(dmoTab, sqlUtil);
                    ExecuteSql(sqlUtil, sql, sqlDump, pretend);
                }
                else
                {
                    string sql = SqlGenerator.GenAlterTable(dbSchema.Tables[dmoTab.PhyName], dmoTab, sqlUtil);
                    if (sql.Length > 0)
                        ExecuteSql(sqlUtil, sql, sqlDump, pretend);
                }
            }
        }
        #endregion

        /// <summary>
        /// Registered by Init. Empties the database list and swaps in a new cache, which drops the
        /// old cache's per-type key sets.
        /// </summary>
        private static void Reset()
        {
            mDbs.Clear();
            mInterCache = new DmoCache();
        }
    }
}
