/*
 * IDbFactory for SQL Server through System.Data.SqlClient. It builds SqlUtil instances, parsers,
 * SQL generators and test databases, and hands out the shared SqlClientSqlDomProvider instead of
 * creating a new one. The DBMS is fixed to SqlServer, so unlike OleDbFactory it takes no
 * constructor arguments.
 */
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.DbFactories
{
    internal sealed class SqlClientDbFactory : IDbFactory
    {
        #region IDbFactory 成员

        public ISqlUtil CreateSqlUtil(string conString)
        {
            PCheck.IsNotNullA(conString, "conString");

            return new SqlUtil(conString);
        }

        public ISqlUtil CreateSqlUtil(System.Data.IDbConnection con)
        {
            // Requires a SqlConnection; any other IDbConnection type fails this cast with
            // InvalidCastException.
            return new SqlUtil((System.Data.SqlClient.SqlConnection)con);
        }

        public DictionaryParser CreateParser()
        {
            return new SqlClientParser();
        }

        public DbmsType DBMS
        {
            get { return DbmsType.SqlServer; }
        }

        public DbProviderType DbProvider
        {
            get { return DbProviderType.SqlClient; }
        }

        public ISqlDomProvider CreateSqlDomProvider()
        {
            return SqlClientSqlDomProvider.Default;
        }

        public ITestDatabase CreateTestDatabase(bool clearDB)
        {
            // Passes clearDB through, so the test database is dropped and recreated when it is
            // true.
            return new SqlClientTestDatabase(DbmsType.SqlServer, clearDB);
        }

        public ISqlGenerator CreateSqlGenerator()
        {
            return new SqlClientSqlGenerator();
        }

        public SqlFeatures SqlFeatures
        {
            get
            {
                // Length, identity and constraint support are combined as flags; OleDbFactory
                // reports none of them.
                return Rallevex.EnterpriseServices.SqlFeatures.SupportLength
               | Rallevex.EnterpriseServices.SqlFeatures.SupportIdentity
               | Rallevex.EnterpriseServices.SqlFeatures.SupportConstraint;
            }
        }
        #endregion
    }
}
