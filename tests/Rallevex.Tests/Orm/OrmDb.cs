using System;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.Utils.Data;

namespace Rallevex.Tests.Orm
{
    /// <summary>The stand-in's "Tests" database as TestDB takes it, and the default Dmo database on it.</summary>
    internal sealed class OrmDb : ITestDatabase
    {
        public static readonly OrmDb Instance = new OrmDb();

        /// <summary>Dmo.Init once, then drops and creates the tables of the given classes (TestDB.ReCreateTables).</summary>
        public static void Tables(params Type[] dmos)
        {
            Database.InitDmo();
            TestDB.ReCreateTables(Instance, dmos);
        }

        /// <summary>Inserts the objects in one session and commits.</summary>
        public static void Insert(params object[] dmos)
        {
            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                foreach (object dmo in dmos)
                {
                    session.Insert(dmo);
                }
                session.Commit();
            }
        }

        public ISqlUtil CreateSqlUtil()
        {
            return new SqlUtil(ConnectionString);
        }

        public string ConnectionString
        {
            get { return Database.ConnectionString("Tests"); }
        }

        public DbmsType DBMS
        {
            get { return DbmsType.SqlServer; }
        }

        public DbProviderType DbProvider
        {
            get { return DbProviderType.SqlClient; }
        }

        public void Dispose()
        {
        }
    }
}
