/*
 * Placeholder IDbFactory for a provider whose implementation is not available: every public
 * member, property getters included, throws NotImplementedException naming the provider type.
 * DbFactory returns it for Oracle, so the failure shows up only when a member is first used, not
 * when the factory is obtained.
 */
using System;
using Rallevex.Utils;
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.Utils.Data;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.DbFactories
{
    internal sealed class NotImplDbFactory : IDbFactory
    {
        private readonly DbProviderType mDbType;

        public NotImplDbFactory(DbProviderType dbType)
        {
            mDbType = dbType;
        }

        /// <summary>
        /// Returns the exception instead of throwing it, so every member, including those with
        /// return values, can be written as throw Error().
        /// </summary>
        Exception Error()
        {
            return new NotImplementedException(
                string.Format("'{0}'对应的数据库工具类DLL没有被引用", mDbType));
        }

        public ISqlUtil CreateSqlUtil(string conString)
        {
            throw Error();
        }

        public ISqlUtil CreateSqlUtil(System.Data.IDbConnection con)
        {
            throw Error();
        }

        public DictionaryParser CreateParser()
        {
            throw Error();
        }

        public ISqlDomProvider CreateSqlDomProvider()
        {
            throw Error();
        }

        public ITestDatabase CreateTestDatabase(bool clearDB)
        {
            throw Error();
        }

        public ISqlGenerator CreateSqlGenerator()
        {
            throw Error();
        }

        public SqlFeatures SqlFeatures
        {
            get { throw Error(); }
        }

        public DbmsType DBMS
        {
            get { throw Error(); }
        }

        public DbProviderType DbProvider
        {
            get { throw Error(); }
        }
    }
}
