/*
 * DDL element that changes one column's type. Build writes the base ALTER TABLE prefix, then ALTER
 * COLUMN, then the column definition.
 */
using System.Linq;
using Rallevex.EnterpriseServices.DataDictionary;

namespace Rallevex.EnterpriseServices.SqlDoms.Ddl
{
    internal sealed class AlterTableAlterColumnType : AlterTableBase
    {
        private readonly ColumnDef mCol;

        public AlterTableAlterColumnType(string table, ColumnDef col)
            : base(table)
        {
            mCol = col;
        }

        // generate sql statement like this:
        // alter table ddddd alter column col22 char(40)
        public override BuildStates Build(BuildContext context)
        {
            base.Build(context);
            context.Append(" ALTER COLUMN ");
            ColumnDefDom colDom = new ColumnDefDom(mCol);

            // Constraints are disabled on this definition, so the column is written without them.
            colDom.DisableConstraint = true;

            colDom.Build(context);

            return BuildStates.None;
        }
    }
}
