/*
 * Writes 'DROP TABLE' followed by the table name through AppendDBObject, and reports None.
 */
using System.Linq;

namespace Rallevex.EnterpriseServices.SqlDoms.Ddl
{
  public class DropTableDom : ISqlDom
  {
    private readonly string mTbl;

    public DropTableDom(string tbl)
    {
      this.mTbl = tbl;
    }

    public string Table { get { return mTbl; } }

    #region ISqlDom 成员

    public BuildStates Build(BuildContext context)
    {
      context.Append("DROP TABLE ");
      context.AppendDBObject(mTbl);
      return BuildStates.None;
    }

    #endregion
  }
}
