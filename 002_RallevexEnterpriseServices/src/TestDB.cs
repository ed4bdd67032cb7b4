/*
 * Manages test databases for the configured provider and DBMS. Create asks the matching factory
 * for an ITestDatabase, records it and registers Reset with ResetUtil; Reset later disposes every
 * recorded database. Helper methods drop, truncate or rebuild the tables behind domain object
 * types, and each opens its own ISqlUtil in a using block. InitDmo rebuilds tables before running
 * Dmo.Init with Direct settings. Provider and Dbms are static, so changing them affects every
 * later Create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices
{
    /// <summary>
    /// 取得测试数据库的类
    /// </summary>
    public static class TestDB
    {
        /// <summary>
        /// These are the values used when Provider and Dbms are never set: SqlClient with Sql2005.
        /// </summary>
        private static DbProviderType mProvider = DbProviderType.SqlClient;
        private static DbmsType mDbms = DbmsType.Sql2005;
        private static readonly List<ITestDatabase> mOpenedDBs = new List<ITestDatabase>();

        /// <summary>
        /// 测试数据库的驱动程序类型
        /// </summary>
        public static DbProviderType Provider
        {
            get { return mProvider; }
            set { mProvider = value; }
        }

        /// <summary>
        /// 测试数据库的Dbms类型
        /// </summary>
        public static DbmsType Dbms
        {
            get { return mDbms; }
            set { mDbms = value; }
        }

        /// <summary>
        /// 取得指定的数据库
        /// </summary>
        /// <returns></returns>
        public static ITestDatabase Create()
        {
            return Create(false);
        }

        /// <summary>
        /// 取得指定的数据库，并且把它清空
        /// </summary>
        /// <returns></returns>
        public static ITestDatabase Create(bool clearDB)
        {
            // clearDB is passed straight to the factory. On every call the database is recorded
            // and Reset is registered with ResetUtil, so each database created here is later
            // disposed by Reset.
            ITestDatabase db = DbFactory.GetFactory(Provider, Dbms).
                CreateTestDatabase(clearDB);
            mOpenedDBs.Add(db);
            ResetUtil.Add(Reset);
            return db;
        }

        /// <summary>
        /// 清空数据库，然后用传入的Dmo初始化默认的Dmo数据库
        /// </summary>
        /// <param name="dmos"></param>
        public static ITestDatabase InitDefaultDmo(params Type[] dmos)
        {
            // Uses Create() without clearing. The Dmo.Init result returned by InitDmo must be 0,
            // or an exception is thrown, though the recreated tables stay in place.
            ITestDatabase db = Create();
            if (InitDmo(db, dmos) != 0)
                throw new RallevexLibException("InitDefaultDmo 应当只用于初始化默认Dmo数据库");
            return db;
        }

        /// <summary>
        /// 把Dmo初始化在传入的数据库上
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dmos"></param>
        /// <returns></returns>
        public static int InitDmo(ITestDatabase db, params Type[] dmos)
        {
            ReCreateTables(db, dmos);
            // Tables are rebuilt first, so Dmo.Init runs against fresh tables for the given types,
            // using Direct settings built from the test database's connection string.
            return Dmo.Init(DbFactory.GetDmoSettings(DmoSettingsType.Direct, db.ConnectionString, db));
        }

        /// <summary>
        /// 删除指定Dmo的数据表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dmos"></param>
        public static void DropTables(ITestDatabase db, params Type[] dmos)
        {
            using (ISqlUtil sqlUtil = db.CreateSqlUtil())
            {
                DropTables(sqlUtil, dmos);
            }
        }

        /// <summary>
        /// 清空指定Dmo的数据内容
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dmos"></param>
        public static void TruncateTables(ITestDatabase db, params Type[] dmos)
        {
            if (dmos.Length == 0)
                return;

            using (ISqlUtil sqlUtil = db.CreateSqlUtil())
            {
                TruncateTables(sqlUtil, dmos);
            }
        }

        public static void TruncateTables(ISqlUtil sqlUtil, params Type[] dmos)
        {
            // All truncate statements for the types go into one collection separated by newlines
            // and run as a single ExecuteNonQuery. Table names come from DmoInfo's MappedDBObject.
            SqlDomCollection<ISqlDom> list = new SqlDomCollection<ISqlDom>("\n", 0);
            foreach (Type dmo in dmos)
            {
                list.Add(new TruncateTableDom(DmoInfo.Get(dmo).MappedDBObject, true));
            }

            ExecuteSqlDom(sqlUtil, list);
        }

        /// <summary>
        /// 删除并重建指定Dmo的数据表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dmos"></param>
        public static void ReCreateTables(ITestDatabase db, params Type[] dmos)
        {
            if (dmos.Length == 0)
                return;

            using (ISqlUtil sqlUtil = db.CreateSqlUtil())
            {
                // Drop comes before create on the same ISqlUtil so that CreateTables does not meet
                // the old tables; tables that are already missing are ignored by doDrop.
                DropTables(sqlUtil, dmos);
                Dmo.CreateTables(sqlUtil, dmos);
            }
        }

        /// <summary>
        /// 重新创建数据表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tbl"></param>
        public static void ReCreateTable(ITestDatabase db, TableDef tbl)
        {
            using (ISqlUtil sqlUtil = db.CreateSqlUtil())
            {
                doDrop(sqlUtil, tbl.PhyName);
                // The test database is passed as the IMultiDbEnabled, so the CREATE text comes
                // from the generator for its provider.
                sqlUtil.ExecuteNonQuery(SqlGenerator.GenCreateTable(tbl, db));
            }
        }

        /// <summary>
        /// 删除某个数据表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="table"></param>
        public static void DropTable(ITestDatabase db, string table)
        {
            using (ISqlUtil sqlUtil = db.CreateSqlUtil())
            {
                doDrop(sqlUtil, table);
            }
        }

        private static void ExecuteSqlDom(ISqlUtil sqlUtil, ISqlDom sqlDom)
        {
            SqlExecutor executor = SqlDom.Build(sqlDom, sqlUtil);
            executor.ExecuteNonQuery(sqlUtil);
        }

        private static void DropTables(ISqlUtil sqlUtil, Type[] dmos)
        {
            TableDef table;
            foreach (Type dmo in dmos)
            {
                // Names to drop come from DomainObjectParser.Parse(...).PhyName, not from DmoInfo
                // as in TruncateTables.
                table = DomainObjectParser.Parse(dmo);
                doDrop(sqlUtil, table.PhyName);
            }
        }

        private static void doDrop(ISqlUtil sqlUtil, string name)
        {
            // Builds a bracket-quoted DROP, doubling any ] in the name: a]b gives drop table
            // [a]]b]. SqlUtilException is caught and ignored, so dropping a table that does not
            // exist, or any other failure reported that way, is silent.
            string drop = "drop table [" + (name == null ? name : name.Replace("]", "]]")) + "]";
            try
            {
                sqlUtil.ExecuteNonQuery(drop);
            }
            catch (SqlUtilException)
            {
            }
        }

        private static void Reset()
        {
            // Disposes the newest database first, the reverse of creation order, then clears the
            // list so a later Reset finds nothing to dispose. Each database must implement
            // IDisposable, or the cast throws InvalidCastException.
            foreach (ITestDatabase db in Enumerable.Reverse(mOpenedDBs))
            {
                ((IDisposable)db).Dispose();
            }
            mOpenedDBs.Clear();
        }
    }
}
