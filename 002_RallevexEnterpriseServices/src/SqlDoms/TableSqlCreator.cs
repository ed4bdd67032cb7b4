using System;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.DataDictionary;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// Statements on a table described by a TableDef.
    /// </summary>
    internal static class TableSqlCreator
    {
        /// <summary>
        /// INSERT INTO [table] ([c1], [c2], ...) VALUES (@P1, @P2, ...): one parameter per column,
        /// in column order, typed by the column's MetaType; the caller sets the values.
        /// </summary>
        public static ISqlDom CreateInsert(TableDef table, IEnumerable<ColumnDef> columns)
        {
            return new InsertDom(table.PhyName, new List<ColumnDef>(columns));
        }

        [Serializable]
        private sealed class InsertDom : ISqlDom
        {
            private readonly string mTable;
            private readonly List<ColumnDef> mColumns;

            public InsertDom(string table, List<ColumnDef> columns)
            {
                mTable = table;
                mColumns = columns;
            }

            public BuildStates Build(BuildContext context)
            {
                context.Append("INSERT INTO ");
                context.AppendDBObject(mTable);
                context.Append(" (");
                for (int i = 0; i < mColumns.Count; i++)
                {
                    if (i > 0) context.Append(", ");
                    context.AppendDBObject(mColumns[i].PhyName);
                }
                context.Append(") VALUES (");
                for (int i = 0; i < mColumns.Count; i++)
                {
                    if (i > 0) context.Append(", ");
                    context.AppendNewVariable(mColumns[i].Meta, null);
                }
                context.Append(")");
                return BuildStates.None;
            }
        }
    }
}
