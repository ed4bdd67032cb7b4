/*
 * Pairs a provider kind with a DBMS kind in an immutable object handed out as IMultiDbEnabled; the
 * private constructor means instances come only from the static properties.
 */
using System.Data.SqlClient;
using System.Data.OleDb;

namespace Rallevex.Utils.Data{
    /// <summary>
    /// 接続を抽象化したデータベースの種類です。
    /// </summary>
    public class DBType:IMultiDbEnabled{
        private readonly DbProviderType mDbProvider;
        private readonly DbmsType mDBMS;

        /// <summary>
        /// データベースをどのプロバイダに接続するかを返します。
        /// </summary>
        public DbProviderType DbProvider{
            get{return mDbProvider;}
        }
        /// <summary>
        /// 接続するDBMSを返します。
        /// </summary>
        public DbmsType DBMS{
            get{return mDBMS;}
        }
        private DBType(DbProviderType provider,DbmsType dbms){
            mDbProvider=provider;
            mDBMS=dbms;
        }

        /// <summary>
        /// 「sqlClientでSql Server」を表す<see cref="DBType"/>のインスタンスを返します。
        /// </summary>
        public static IMultiDbEnabled SqlServer{
            // Each read builds a new instance, and DBType does not override Equals, so two reads
            // compare unequal by reference.
            get{return new DBType(DbProviderType.SqlClient,DbmsType.sqlserver);}
        }
        /// <summary>
        /// 「sqlClientでSql Server 2005」を表す<see cref="DBType"/>のインスタンスを返します。
        /// </summary>
        public static IMultiDbEnabled SqlServer2005{
            // Uses the same provider as SqlServer and differs only in the DBMS value.
            get{return new DBType(DbProviderType.SqlClient,DbmsType.SqlServer2005);}
        }
    }
}
