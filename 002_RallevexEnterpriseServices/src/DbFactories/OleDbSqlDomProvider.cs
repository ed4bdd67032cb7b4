/*
 * SQL DOM provider for OleDb. It quotes identifiers in square brackets except for Access, where
 * names are written bare, and it creates OleDbParameter objects. It gives no last-identity query
 * and no row-range support, and it writes table truncation as a DELETE.
 */
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;
using Rallevex.Utils.Data;
using System;
using System.Data.OleDb;
using System.Linq;

namespace Rallevex.EnterpriseServices.DbFactories
{
    internal sealed class OleDbSqlDomProvider : ISqlDomProvider
    {
        private readonly string mLeftQuote;
        private readonly string mRightQuote;
        private readonly DbmsType mDBMS;

        public OleDbSqlDomProvider(DbmsType dbms)
        {
            mDBMS = dbms;

            mLeftQuote = "[";
            mRightQuote = "]";
            // For Access both quotes are empty strings, so a table named Orders is written as
            // Orders rather than [Orders].
            if (dbms == DbmsType.Access)
            {
                mLeftQuote = string.Empty;
                mRightQuote = string.Empty;
            }
        }

        public string LeftQuote
        {
            get { return mLeftQuote; }
        }

        public string RightQuote
        {
            get { return mRightQuote; }
        }

        public ISqlDom LastIdentity
        {
            get { throw new NotSupportedException(); }
        }

        public BuildStates BuildTruncateTable(BuildContext context, TableTableSource table, bool ignoreNotExist)
        {
            // Truncation is written as an unfiltered DELETE FROM the table, e.g. DELETE FROM
            // [Orders].
            context.Append("DELETE FROM ");
            table.Build(context);

            return BuildStates.None;
        }

        public void InsertRangeDom(SqlDomCollection<ISqlDom> runCol, SelectRange range)
        {
            // Row ranges cannot be expressed for OleDb here, so any request for one fails.
            throw new NotSupportedException();
        }

        public DbmsType DBMS
        {
            get { return mDBMS; }
        }

        public DbProviderType DbProvider
        {
            get { return DbProviderType.OleDb; }
        }

        public System.Data.IDbDataParameter CreateDataParameter(string name, object value)
        {
            return new OleDbParameter(name, value);
        }

        public System.Data.IDbDataParameter CreateDataParameter(string name, MetaType dbType, object value)
        {
            // Maps the library's MetaType to its OleDbType and sets the value after construction.
            return new OleDbParameter(name, dbType.OleDbType)
            {
                Value = value,
            };
        }
    }
}
