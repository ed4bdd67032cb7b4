/*
 * Writes 'DROP INDEX name ON table', naming the owning table; AlterTableAlterColumn uses it before
 * changing a column's type.
 */
using System.Linq;

namespace Rallevex.EnterpriseServices.SqlDoms.Ddl
{
  internal sealed class DropIndexDom : ISqlDom
  {
    private readonly string mTable;
    private readonly string mIndexName;

    public DropIndexDom(string table, string indexName)
    {
      this.mTable = table;
      this.mIndexName = indexName;
    }

    #region ISqlDom 成员

    public BuildStates Build(BuildContext context)
    {
      context.Append("DROP INDEX ");
      context.AppendDBObject(mIndexName);
      context.Append(" ON ");
      context.AppendDBObject(mTable);
      return BuildStates.None;
    }

    #endregion
  }
}
