/*
 * Builds an ALTER TABLE statement that adds a named DEFAULT constraint for one column. The base
 * class writes the ALTER TABLE prefix first, then this class appends the constraint name, the
 * constant default value and the target column.
 */
using Rallevex.EnterpriseServices.DataDictionary;

namespace Rallevex.EnterpriseServices.SqlDoms.Ddl
{
    /*
     * Sql Server: 
     * 
     * ALTER TABLE <表名> 
     * ADD CONSTRAINT DF_<表名>_<列名> DEFAULT 1 FOR <列名>
     * GO
     * 
     * Oracle:
     * 
     * CREATE TABLE <表名>(<列名> int DEFAULT 1, .... );
     * 
     */

    internal sealed class AlterTableAddDefault : AlterTableBase
    {
        private readonly ColumnDef mCol;
        public AlterTableAddDefault(string table, ColumnDef col)
            : base(table)
        {
            mCol = col;
        }

        public override BuildStates Build(BuildContext context)
        {
            base.Build(context);
            context.Append(" ADD CONSTRAINT ");

            context.Append(DBName);

            context.Append(" DEFAULT ");
            // The default goes through ConstValue, so the value's type determines how it is
            // rendered in the SQL.
            SqlExpression.ConstValue(mCol.DefaultValue).Build(context);
            context.Append(" FOR ");

            context.AppendDBObject(mCol.PhyName);
            return BuildStates.None;
        }

        private string DBName
        {
            // For table Orders and column Status this gives "DF__Orders__Status", with double
            // underscores; unlike the table and column written by AppendDBObject, the name is used
            // as plain text.
            get { return "DF__" + Table + "__" + mCol.PhyName; }
        }
    }
}
