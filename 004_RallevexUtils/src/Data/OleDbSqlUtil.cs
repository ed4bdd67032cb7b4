/*
 * Connects the shared generic SQL helper base to the OleDb provider by supplying its connection,
 * command, parameter and exception types. It adds an override that rolls back while ignoring OleDb
 * failures. Its DBMS property works out which database engine sits behind the OleDb connection by
 * scanning the connection string once and caching the result.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlTypes;

namespace Rallevex.Utils.Data
{
    /// <summary>
    /// SQL数据库帮助类
    /// </summary>
    public sealed class OleDbSqlUtil : BaseSqlUtil<OleDbConnection, OleDbTransaction, OleDbCommand, OleDbDataAdapter, OleDbType, OleDbParameter, OleDbException, OleDbSqlUtilService>, ISqlUtil, IMultiDbEnabled
    {
        #region Ctor
        public OleDbSqlUtil(string conString)
            : this(new OleDbConnection(conString))
        {

        }

        public OleDbSqlUtil(OleDbConnection con)
            : base(con)
        {
        }
        #endregion

        #region API
        internal override void SafeRollback()
        {
           
            try
            {
                // Only OleDbException is swallowed; any other exception from the base rollback
                // still propagates.
                base.SafeRollback();
            }
            catch (System.Data.OleDb.OleDbException)
            { }
        }

        public override DbProviderType DbProvider
        {
            get { return DbProviderType.OleDb; }
        }

        DbmsType mDbms;
        public override DbmsType DBMS
        {
            get
            {
                // The scan runs while mDbms equals unknow, and its result is kept so later reads
                // skip it. The order of the checks matters: a string containing "EXCEL" is classed
                // as excel before the Jet provider check, even though it also contains
                // "MICROSOFT.JET.OLEDB.". If no marker matches and PCheck.Fail returns, mDbms
                // stays unknow and the next read scans again.
                if (mDbms == DbmsType.unknow)
                {
                    string str = Connection.ConnectionString.ToUpper();
                    if (str.IndexOf("EXCEL", System.StringComparison.OrdinalIgnoreCase) != -1)
                        mDbms = DbmsType.excel;
                    else if (str.IndexOf("DBASE", System.StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        mDbms = DbmsType.dBase;
                    }
                    else if (str.IndexOf("MICROSOFT.JET.OLEDB.", System.StringComparison.OrdinalIgnoreCase) != -1 || str.IndexOf("ACCESS", System.StringComparison.OrdinalIgnoreCase) != -1)
                        mDbms = DbmsType.access;
                    else if (str.IndexOf("MSDAORA", System.StringComparison.OrdinalIgnoreCase) != -1)
                        mDbms = DbmsType.oracle;
                    else if (str.IndexOf("SQLOLEDB", System.StringComparison.OrdinalIgnoreCase) != -1)
                        mDbms = DbmsType.sqlserver;
                    else
                        PCheck.Fail("无法识别DBMS类型：" + str);
                }
                return mDbms;
            }
        }
        #endregion
    }
}
