/*
 * Hands out SQL Server test databases from a fixed pool of three names shared by all instances.
 * The static constructor connects to the local default instance, or to .\SQLEXPRESS when no
 * default instance is listed, and creates any pool database missing on the server. Each instance
 * pops one name, optionally drops and recreates that database, and exposes a connection string to
 * it. Dispose pushes the name back for the next test, so a fourth instance held at the same time
 * fails.
 */
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Data.SqlClient;

namespace Rallevex.EnterpriseServices.DbFactories
{
    internal sealed class SqlClientTestDatabase : ITestDatabase
    {
        /// <summary>
        /// Set to null by Dispose, so a second Dispose does nothing and the name returns to the
        /// pool only once.
        /// </summary>
        private string mDb;
        private readonly string mConnectionString;
        private readonly DbmsType mDbms;

        /// <summary>
        /// Thread-safe pool of free database names, shared by all instances.
        /// </summary>
        private static readonly ConcurrentStack<string> mDBs;

        static SqlClientTestDatabase()
        {
            mDBs = InitTestDatabase();

            string masterCon = GetMasterConnection().ToString();
            string[] dbs = SqlUtil.SGetDbsInServer(masterCon);
            foreach (string db in mDBs)
            {
                if (!Array.Exists(dbs, x => x == db))
                {
                    CreateDatabase(masterCon, db);
                }
            }
        }

        public SqlClientTestDatabase(DbmsType dbms, bool clearDB)
        {
            mDbms = dbms;

            mDb = GetDatabase();

            SqlConnectionString masterCS = GetMasterConnection();
            string masterCon = masterCS.ToString();
            // masterCon was captured before the database is switched here, so it still points at
            // master for the drop and create below.
            masterCS.Database = mDb;
            mConnectionString = masterCS.ToString();

            try
            {
                if (clearDB)
                {
                    DropDatabase(masterCon, mDb);
                    CreateDatabase(masterCon, mDb);
                }
            }
            catch
            {
                // Returns the popped name to the pool before rethrowing, so a failed drop or
                // create does not lose a pool slot.
                this.Dispose();
                throw;
            }
        }

        #region ITestDatabase Members

        public ISqlUtil CreateSqlUtil()
        {
            return new SqlUtil(ConnectionString);
        }

        public string ConnectionString
        {
            get { return mConnectionString; }
        }

        public void Dispose()
        {
            if (mDb != null)
            {
                RevokeDatabase(mDb);
                mDb = null;
            }
        }

        public DbProviderType DbProvider
        {
            get { return DbProviderType.SqlClient; }
        }

        public DbmsType DBMS
        {
            get { return mDbms; }
        }

        #endregion

        static ConcurrentStack<string> InitTestDatabase()
        {
            ConcurrentStack<string> dbs = new ConcurrentStack<string>();
            // Pushed in reverse, so __unit_test_1 is on top and is popped first.
            dbs.Push("__unit_test_3");
            dbs.Push("__unit_test_2");
            dbs.Push("__unit_test_1");
            return dbs;
        }

        static string GetDatabase()
        {
            string db;
            // An empty pool means three instances are still undisposed; this throws instead of
            // waiting.
            if (!mDBs.TryPop(out db))
            {
                throw new RallevexLibException("SqlClient的测试数据库已经用完，请检查测试完毕后是否调用了ITestDatabase.Dispose()");
            }
            return db;
        }

        static void RevokeDatabase(string db)
        {
            mDBs.Push(db);
        }

        // 根据SQLexpress的安装情况，使用不同的实例进行测试
        static SqlConnectionString GetMasterConnection()
        {
            string[] instances = GetInstalledInstances();
            // MSSQLSERVER names the default instance; without it the code uses the SQLEXPRESS
            // named instance.
            if (Array.IndexOf(instances, "MSSQLSERVER") == -1)
                return new SqlConnectionString(@".\SQLEXPRESS", "master");
            return new SqlConnectionString(".", "master");
        }

        static string[] GetInstalledInstances()
        {
            string[] instances = GetInstalledInstances(Registry.LocalMachine);
            if (instances != null)
                return instances;

            // If the default registry view has no InstalledInstances value, retries in the 64-bit
            // view, which a 32-bit process does not see by default.
            return GetInstalledInstances(RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, 
                RegistryView.Registry64));
        }

        static string[] GetInstalledInstances(RegistryKey registryKey)
        {
            RegistryKey microsoftSQLServerKey = registryKey
                .OpenSubKey("SOFTWARE")
                .OpenSubKey("Microsoft")
                .OpenSubKey("Microsoft SQL Server");
            return (string[])microsoftSQLServerKey.GetValue("InstalledInstances");
        }

        static void CreateDatabase(string masterCon, string db)
        {
            using (ISqlUtil sqlUtil = new SqlUtil(masterCon))
            {
                sqlUtil.ExecuteNonQuery("create database [" + db + "]");
                // Simple recovery lets SQL Server truncate the log at checkpoints, which keeps the
                // test database's log from growing.
                sqlUtil.ExecuteNonQuery("alter database [" + db + "] set recovery simple");

                // 当程序并发访问同一个数据库的时候，SQLServer会在用完连接以后auto_close数据库，导致极慢的auto_open，所以要关掉
                // 异步地自动更新统计信息，这样更新很少的操作可以不受影响
                sqlUtil.ExecuteNonQuery("ALTER DATABASE [" + db + "] SET AUTO_CLOSE OFF WITH NO_WAIT");
                sqlUtil.ExecuteNonQuery("ALTER DATABASE [" + db + "] SET AUTO_UPDATE_STATISTICS_ASYNC ON WITH NO_WAIT");
            }
        }

        static void DropDatabase(string masterCon, string db)
        {
            // Pooled connections are cleared first, because a pooled connection still open on the
            // database would make DROP DATABASE fail.
            SqlConnection.ClearAllPools();
            using (ISqlUtil sqlUtil = new SqlUtil(masterCon))
            {
                sqlUtil.ExecuteNonQuery("drop database [" + db + "]");
            }
        }
    }
}
