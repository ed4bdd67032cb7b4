/*
 * Stateless SQL DOM provider for SQL Server, used through the single Default instance. It quotes
 * names in square brackets, supplies SELECT @@identity for the last inserted identity, limits row
 * counts by inserting a TOP element, and writes truncation with an optional existence guard. It
 * asserts that row ranges start at offset zero.
 */
using System;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DbFactories
{
    internal sealed class SqlClientSqlDomProvider : ISqlDomProvider
    {
        #region ISqlDomProvider Members

        public DbmsType DBMS
        {
            get { return DbmsType.SqlServer; }
        }

        public DbProviderType DbProvider
        {
            get { return DbProviderType.SqlClient; }
        }

        public string LeftQuote
        {
            get { return "["; }
        }

        public string RightQuote
        {
            get { return "]"; }
        }

        /// <summary>
        /// One shared snippet serves every caller, since it holds only fixed text.
        /// </summary>
        private static readonly SnippetSqlDom mLastIdentity = new SnippetSqlDom("SELECT @@identity");

        public ISqlDom LastIdentity
        {
            get { return mLastIdentity; }
        }

        public void InsertRangeDom(SqlDomCollection<ISqlDom> runCol, SelectRange range)
        {
            // TOP n can only take the first rows, so a non-zero offset cannot be expressed.
            PCheck.Assert(range.Offset == 0, "SqlClient不支持从非0开始的offset");

            // Index 1 puts TOP right after the collection's first element.
            runCol.Insert(1, new Top(range));
        }

        public BuildStates BuildTruncateTable(BuildContext context, TableTableSource table, bool ignoreNotExist)
        {
            // With ignoreNotExist, TRUNCATE is wrapped in IF EXISTS over a sysobjects lookup for a
            // user table of that name, so a missing table is skipped.
            if (ignoreNotExist)
            {
                context.Append("IF EXISTS (SELECT * FROM dbo.sysobjects WHERE id=object_id('");
                context.AppendDBObject(table.Table);
                context.Append("') and OBJECTPROPERTY(id, 'IsUserTable') = 1)");
                context.AppendLine();
            }

            context.Append("TRUNCATE TABLE ");
            table.Build(context);

            return BuildStates.None;
        }

        #endregion

        #region Top class

        private sealed class Top : ISqlDom
        {
            private readonly SelectRange Range;

            public Top(SelectRange range)
            {
                Range = range;
            }

            public BuildStates Build(BuildContext context)
            {
                PCheck.IsNotNullA(context, "context");
                PCheck.Assert(Range.Offset == 0, "Sql Server不支持Offset不等于0");

                context.Append("TOP ");
                // Only Length is emitted: a range of length 20 produces TOP 20.
                context.Append(Range.Length.ToString());
                return BuildStates.None;
            }
        }

        #endregion

        #region 这个类是线程安全的，提供静态抽象实现
        public static readonly SqlClientSqlDomProvider Default = new SqlClientSqlDomProvider();

        /// <summary>
        /// The private constructor makes Default the only instance.
        /// </summary>
        private SqlClientSqlDomProvider()
        {
        }
        #endregion

        public System.Data.IDbDataParameter CreateDataParameter(string name, object value)
        {
            return new System.Data.SqlClient.SqlParameter(name, value);
        }

        public System.Data.IDbDataParameter CreateDataParameter(string name, MetaType dbType, object value)
        {
            return new System.Data.SqlClient.SqlParameter(name, dbType.SqlDbType) { Value = value };
        }
    }
}
