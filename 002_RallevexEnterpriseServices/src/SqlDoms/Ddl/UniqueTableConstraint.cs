/*
 * Writes a table-level 'CONSTRAINT name UNIQUE (column)' clause for CREATE TABLE; the name is
 * appended as given and the column through AppendDBObject.
 */
using System.Linq;

namespace Rallevex.EnterpriseServices.SqlDoms.Ddl
{
  internal sealed class UniqueTableConstraint : ISqlDom
  {
    private readonly string mName;
    private readonly string mColumn;

    public UniqueTableConstraint(string name, string column)
    {
      this.mName = name;
      this.mColumn = column;
    }
    #region ISqlDom 成员

    public BuildStates Build(BuildContext context)
    {
      context.Append("CONSTRAINT ");
      context.Append(mName);
      context.Append(" UNIQUE (");
      context.AppendDBObject(mColumn);
      context.Append(")");
      return BuildStates.None;
    }

    #endregion
  }
}
