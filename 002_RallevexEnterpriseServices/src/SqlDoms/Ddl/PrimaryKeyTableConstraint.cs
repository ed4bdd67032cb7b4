/*
 * Writes 'CONSTRAINT PK_<table> PRIMARY KEY (cols)' over the columns marked IsKey, in collection
 * order and separated by commas.
 */
using System.Linq;

namespace Rallevex.EnterpriseServices.SqlDoms.Ddl
{
  internal sealed class PrimaryKeyTableConstraint : ISqlDom
  {
    private readonly ColumnDefDomCollection mColumns;
    private readonly string mTable;

    public PrimaryKeyTableConstraint(ColumnDefDomCollection columns, string table)
    {
      this.mColumns = columns;
      this.mTable = table;
    }
    #region ISqlDom 成员

    public BuildStates Build(BuildContext context)
    {
      SqlDomCollection<ISqlDom> dom = new SqlDomCollection<ISqlDom>(", ");
      foreach (ColumnDefDom col in mColumns)
      {
        if (col.Column.IsKey)
        {
          dom.Add(new ColumnRef(col.Column.PhyName));
        }
      }

      // With no key columns nothing is written and NoContent is returned, so a table without keys
      // gets no primary key clause.
      if (dom.Count == 0)
      {
        return BuildStates.NoContent;
      }

      context.Append("CONSTRAINT PK_");
      // The table name is appended as-is into the constraint name, without going through
      // AppendDBObject.
      context.Append(mTable);

      context.Append(" PRIMARY KEY (");
      dom.Build(context);
      context.Append(")");
      return BuildStates.None;
    }

    #endregion
  }
}
