/*
 * Writes a table name for FROM, with an optional alias after a space, and sends both through
 * AppendDBObject.
 */
using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// A table of FROM, with an optional alias: [table] [alias]
    /// </summary>
    [Serializable]
    public sealed class TableTableSource : ISqlDom
    {
        private readonly string mTable;
        private readonly string mAlias;

        public TableTableSource(string table) : this(table, null)
        {
        }

        public TableTableSource(string table, string alias)
        {
            mTable = table;
            mAlias = alias;
        }

        public string Table
        {
            get { return mTable; }
        }

        public BuildStates Build(BuildContext context)
        {
            context.AppendDBObject(mTable);
            // A null or empty alias writes only the table. For example, ("Orders", "o") writes the
            // table, a space, then o, and each name goes through AppendDBObject.
            if (!string.IsNullOrEmpty(mAlias))
            {
                context.Append(" ");
                context.AppendDBObject(mAlias);
            }
            return BuildStates.None;
        }
    }
}
