/*
 * Writes 'CREATE [UNIQUE] INDEX name ON table (column)' for a single column; the constructor
 * requires a non-empty index name.
 */
using System;
using System.Linq;
using Rallevex.Utils;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.SqlDoms.Ddl
{
  internal sealed class SingleColumnCreateIndexDom : ISqlDom
  {
    private readonly string mIndexName;
    private readonly string mTable;
    private readonly string mColumn;
    private readonly ColumnIndexType mIndexType;

    public SingleColumnCreateIndexDom(string tbl, string column, string indexName, ColumnIndexType indexType)
    {
      this.mTable = tbl;
      this.mColumn = column;
      this.mIndexName = indexName;
      this.mIndexType = indexType;
      PCheck.Assert(!String.IsNullOrEmpty(indexName));
    }

    public string Table { get { return mTable; } }
    public string Column { get { return mColumn; } }

    public ColumnIndexType IndexType { get { return mIndexType; } }

    #region ISqlDom 成员

    public BuildStates Build(BuildContext context)
    {


      // On Sqlite nothing is appended and NoContent is returned, so index creation, including the
      // recreation in AlterTableAlterColumn.BuildAlterType, produces no SQL there.
      if (context.Provider.DbProvider == DbProviderType.Sqlite)
      {
        return BuildStates.NoContent;
      }

      context.Append("CREATE ");

      // Only the Unique value adds the keyword; Normal and any other value produce a plain index.
      if (IndexType == ColumnIndexType.Unique)
      {
        context.Append("UNIQUE ");
      }

      context.Append("INDEX ");
      context.AppendDBObject(mIndexName);
      context.Append(" ON ");
      context.AppendDBObject(Table);
      context.Append(" (");
      context.AppendDBObject(Column);
      context.Append(")");
      return BuildStates.None;
    }

    #endregion
  }
}
