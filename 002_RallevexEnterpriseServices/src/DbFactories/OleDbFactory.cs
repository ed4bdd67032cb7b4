/*
 * IDbFactory for the OleDb provider that passes the DBMS chosen at construction to every parser,
 * SQL DOM provider, test database and table generator it creates. The factory also acts as its own
 * ISqlGenerator.
 */
using System;
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.EnterpriseServices.SqlDoms;


namespace Rallevex.EnterpriseServices.DbFactories
{
    internal sealed class OleDbFactory : IDbFactory, ISqlGenerator
    {
        private readonly DbmsType mDbms;

        public OleDbFactory(DbmsType dbms)
        {
            mDbms = dbms;
        }

        #region IDbFactory Members

        public ISqlUtil CreateSqlUtil(string conString)
        {
            PCheck.IsNotNullA(conString, "conString");

            return new OleDbSqlUtil(conString);
        }

        public ISqlUtil CreateSqlUtil(System.Data.IDbConnection con)
        {
            // The connection must be an OleDbConnection; any other IDbConnection makes this cast
            // throw InvalidCastException.
            return new OleDbSqlUtil((System.Data.OleDb.OleDbConnection)con);
        }

        public DictionaryParser CreateParser()
        {
            return new OleDbParser(DBMS);
        }

        public DbmsType DBMS
        {
            get { return mDbms; }
        }

        public DbProviderType DbProvider
        {
            get { return DbProviderType.OleDb; }
        }

        public ISqlDomProvider CreateSqlDomProvider()
        {
            return new OleDbSqlDomProvider(DBMS);
        }

        public ITestDatabase CreateTestDatabase(bool clearDB)
        {
            return new OleDbTestDatabase(DBMS);
        }

        public ISqlGenerator CreateSqlGenerator()
        {
            // Returns this instance, so the generator works with the factory's own DBMS.
            return this;
        }

        public SqlFeatures SqlFeatures
        {
            // Reports no features, unlike SqlClientDbFactory, which reports length, identity and
            // constraint support.
            get { return Rallevex.EnterpriseServices.SqlFeatures.None; }
        }

        #endregion

        #region ISqlGenerator Members

        public string GenCreateTable(TableDef table)
        {
            // Each call builds a new generator for the given table and the factory's DBMS.
            return new OleDbCreateTableGenerator(table, DBMS).Gen();
        }

        public string GenAlterTable(TableDef dbTable, TableDef expectTable)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
