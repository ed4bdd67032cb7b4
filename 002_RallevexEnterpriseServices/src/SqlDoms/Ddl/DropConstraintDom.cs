/*
 * Writes 'ALTER TABLE table DROP CONSTRAINT name'; AlterTableAlterColumn uses it to remove a
 * unique constraint before altering the column.
 */
using System.Linq;

namespace Rallevex.EnterpriseServices.SqlDoms.Ddl
{
  internal sealed class DropConstraintDom : ISqlDom
  {
    private readonly string mTable;
    private readonly string mName;

    public DropConstraintDom(string table, string name)
    {
      this.mTable = table;
      this.mName = name;
    }
    #region ISqlDom 成员

    public BuildStates Build(BuildContext context)
    {
      context.Append("ALTER TABLE ");
      context.AppendDBObject(mTable);
      context.Append(" DROP CONSTRAINT ");
      context.AppendDBObject(mName);
      return BuildStates.None;
    }

    #endregion
  }
}
