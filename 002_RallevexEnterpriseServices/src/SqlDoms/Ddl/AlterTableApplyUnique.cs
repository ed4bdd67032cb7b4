/*
 * Writes ' ADD CONSTRAINT name UNIQUE (column)' after the text produced by AlterTableBase.Build,
 * ignoring the base result; AlterTableAlterColumn uses it to add or restore a unique constraint.
 */
using System.Linq;

namespace Rallevex.EnterpriseServices.SqlDoms.Ddl
{
  internal sealed class AlterTableApplyUnique : AlterTableBase
  {
    private readonly string mColumn;
    private readonly string mName;
    public AlterTableApplyUnique(string table, string column, string name)
      : base(table)
    {
      this.mColumn = column;
      this.mName = name;
    }

    public override BuildStates Build(BuildContext context)
    {
      base.Build(context);
      context.Append(" ADD CONSTRAINT ");
      context.AppendDBObject(mName);
      context.Append(" UNIQUE (");
      context.AppendDBObject(mColumn);
      context.Append(")");
      return BuildStates.None;
    }
  }
}
