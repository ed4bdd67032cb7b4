/*
 * Builds a CREATE TABLE statement from a list of ColumnDefDom entries, writing one column per
 * indented line inside parentheses. When the provider supports constraints, the column list is
 * followed by a primary key constraint over the key columns and by a unique constraint for each
 * column that has a Unique definition. Otherwise only the columns are written.
 */
using System.Collections.Generic;
using System.Linq;
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.EnterpriseServices.DataDictionary;
using System.Diagnostics;

namespace Rallevex.EnterpriseServices.SqlDoms.Ddl
{
  public class CreateTableDom : ISqlDom
  {
    private string mTable;
    private readonly ColumnDefDomCollection mColumns = new ColumnDefDomCollection();
    public CreateTableDom(string table)
    {
      this.Table = table;
    }

    #region ISqlDom 成员

    public BuildStates Build(BuildContext context)
    {

      CheckTwoIdentityColumns();

      context.Append("CREATE TABLE ");
      context.AppendDBObject(Table);
      context.AppendLine();
      context.Append("(");
      context.AppendLine();
      context.Append("  ");

      if ((context.SqlFeatures & SqlFeatures.SupportConstraint) != 0)
      {
        SqlDomCollection<ISqlDom> dom = new SqlDomCollection<ISqlDom>(ColumnDefDomCollection.SEP);

        foreach (ColumnDefDom col in Columns)
        {
          dom.Add(col);
        }

        // The key constraint receives the whole column collection and selects the key columns
        // itself when it is built.
        dom.Add(new PrimaryKeyTableConstraint(mColumns, Table));

        foreach (ColumnDefDom col in Columns)
        {
          if (col.Column.Unique != null)
          {
            dom.Add(new UniqueTableConstraint(col.Column.Unique.DBName, col.Column.PhyName));
          }
        }

        dom.Build(context);
      }
      else
      {
        mColumns.Build(context);
      }

      context.AppendLine();
      context.Append(")");
      return BuildStates.None;
    }

    /// <summary>
    /// Compiled out of non-DEBUG builds, so release builds do not check for more than one identity
    /// column.
    /// </summary>
    [Conditional("DEBUG")]
    private void CheckTwoIdentityColumns()
    {
      int count = 0;
      foreach (ColumnDefDom col in Columns)
      {
        if (col.Column.IsIdentity)
        {
          count++;
        }
      }

      PCheck.Assert(count <= 1, "不支持两个列以上使用Identity字段");
    }

    #endregion

    public string Table
    {
      get { return this.mTable; }
      set
      {
        PCheck.IsNotNullA(value, "value");
        this.mTable = value;
      }
    }

    public IList<ColumnDefDom> Columns
    {
      get { return this.mColumns; }
    }
  }
}
