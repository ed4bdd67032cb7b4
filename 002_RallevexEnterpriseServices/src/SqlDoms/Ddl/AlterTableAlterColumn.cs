/*
 * Turns an old and a new definition of the same physical column into a sequence of DDL statements,
 * gathered in a CollectionDom and built together. Build checks each difference in a fixed order.
 * It adds a newly defined default, fills existing NULLs before the column becomes NOT NULL, and
 * alters the column type when it widens or its nullability changes. It then adds a newly defined
 * unique constraint and index. Widening is judged by a static weight table over TypeKind and by
 * growth in string length.
 */
using System;
using System.Collections.Generic;
using Rallevex.Utils;
using Rallevex.Utils.TypeDescs;
using Rallevex.EnterpriseServices.DataDictionary;

namespace Rallevex.EnterpriseServices.SqlDoms.Ddl
{
  public class AlterTableAlterColumn : ISqlDom
  {
    private readonly string mTable;
    private readonly ColumnDef mOldCol;
    private readonly ColumnDef mNewCol;

    public AlterTableAlterColumn(string table, ColumnDef oldCol, ColumnDef newCol)
    {
      this.mTable = table;
      this.mOldCol = oldCol;
      this.mNewCol = newCol;

      // Only in-place changes are supported: both definitions must share the physical name, which
      // BuildAlterType also relies on when recreating the old index and constraint.
      PCheck.Assert(mOldCol.PhyName == mNewCol.PhyName, "{0}/{1}", mOldCol.PhyName, mNewCol.PhyName);
    }

    #region ISqlDom 成员

    public BuildStates Build(BuildContext context)
    {
      CollectionDom dom = new CollectionDom();

      if (mOldCol.DefaultValue == null && mNewCol.DefaultValue != null)
      {
        dom.Add(BuildApplyDefaultValue());
      }

      // This runs before the type change because IsToNotNull implies AllowNullChanged, so every
      // UPDATE of NULL rows here is followed by the ALTER that makes the column NOT NULL.
      if (IsToNotNull())
      {
        BuildPrepToNotNull(dom, context);
      }

      // Example: Int32 (259) to Int64 (260) alters the type; Int64 to Int32 does not, and neither
      // does Decimal to Guid, since both weigh 262.
      if (GetTypeWeight(mNewCol) > GetTypeWeight(mOldCol) || LengthExpended() || AllowNullChanged())
      {
        BuildAlterType(dom);
      }

      // These are added only when the old column had none; an existing unique constraint or index
      // is left in place, or is dropped and restored by BuildAlterType.
      if (mOldCol.Unique == null && mNewCol.Unique != null)
      {
        dom.Add(BuildApplyUnique());
      }

      if (mOldCol.Index == null && mNewCol.Index != null)
      {
        dom.Add(BuildCreateIndex());
      }

      return dom.Build(context);
    }


    #endregion

    /// <summary>
    /// The old index and unique constraint are dropped before the ALTER and recreated afterwards
    /// under their old names and the shared physical column name.
    /// </summary>
    private void BuildAlterType(ICollection<ISqlDom> doms)
    {
      if (mOldCol.Index != null)
      {
        doms.Add(new DropIndexDom(mTable, mOldCol.Index.DBName));
      }

      if (mOldCol.Unique != null)
      {
        doms.Add(new DropConstraintDom(mTable, mOldCol.Unique.DBName));
      }

      doms.Add(BuildAlterTableType());

      if (mOldCol.Index != null)
      {
        doms.Add(new SingleColumnCreateIndexDom(mTable, mOldCol.PhyName, mOldCol.Index.DBName, (ColumnIndexType)mOldCol.Index.IndexType));
      }

      if (mOldCol.Unique != null)
      {
        doms.Add(new AlterTableApplyUnique(mTable, mOldCol.PhyName, mOldCol.Unique.DBName));
      }
    }


    private void BuildPrepToNotNull(ICollection<ISqlDom> doms, BuildContext context)
    {
      UpdateDom dom = new UpdateDom(mTable);

      dom.Columns.Add(mOldCol.PhyName, ResolveDefaultValue(context));

      dom.Where.Conditions.Add(SqlCondition.IsNull(mOldCol.PhyName));

      doms.Add(dom);
    }

    /// <summary>
    /// Prefers the new column's declared default. Otherwise it uses a zero of the column's kind;
    /// for any other kind it records an error in the context and returns null.
    /// </summary>
    private object ResolveDefaultValue(BuildContext context)
    {
      if (mNewCol.DefaultValue != null)
      {
        return mNewCol.DefaultValue;
      }

      object ret = ResolveDefaultValue(mNewCol.Meta.DotNetType.Kind);

      if (ret == null)
      {
        context.AppendError(String.Format("没有定义默认值，无法转换为非空类型。表: {0} 列: {1}", mTable, mNewCol.PhyName));
      }

      return ret;
    }

    /// <summary>
    /// The boxed zeros match the column kind; for example, Int16 yields a short 0 rather than an
    /// int.
    /// </summary>
    internal static object ResolveDefaultValue(TypeKind typeKind)
    {
      switch (typeKind)
      {
        case TypeKind.Int32:
          return 0;
        case TypeKind.Int16:
          return (Int16)0;
        case TypeKind.Int64:
          return 0L;
        case TypeKind.Decimal:
          return 0M;
        default:
          return null;
      }
    }

    private bool IsToNotNull()
    {
      return mOldCol.AllowNull && !mNewCol.AllowNull;
    }

    private bool AllowNullChanged()
    {
      return mOldCol.AllowNull != mNewCol.AllowNull;
    }

    private ISqlDom BuildApplyDefaultValue()
    {
      return new AlterTableAddDefault(mTable, mNewCol);
    }

    private SingleColumnCreateIndexDom BuildCreateIndex()
    {
      return new SingleColumnCreateIndexDom(mTable, mNewCol.PhyName, mNewCol.Index.DBName, (ColumnIndexType)mNewCol.Index.IndexType);
    }

    private AlterTableApplyUnique BuildApplyUnique()
    {
      return new AlterTableApplyUnique(mTable, mNewCol.PhyName, mNewCol.Unique.DBName);
    }

    private bool LengthExpended()
    {
      return IsStringType(mOldCol) && IsStringType(mNewCol) && mNewCol.Meta.Length > mOldCol.Meta.Length;
    }

    private static bool IsStringType(ColumnDef col)
    {
      return (col.Meta.DotNetType.Kind == TypeKind.String);
    }

    private AlterTableAlterColumnType BuildAlterTableType()
    {
      return new AlterTableAlterColumnType(mTable, mNewCol);
    }

    private static int GetTypeWeight(ColumnDef col)
    {
      return TypeWeight[(int)col.Meta.DotNetType.Kind];
    }

    /// <summary>
    /// Indexed by the integer value of TypeKind and sized to the largest enum value, which is
    /// asserted to be below 50. Kinds given no weight keep Int32.MinValue, so a change from such a
    /// kind to a weighted one, such as String to Int32, counts as widening.
    /// </summary>
    readonly static int[] TypeWeight= InitTypeWeight();

    private static int[] InitTypeWeight()
    {
      int max = 0;
      foreach (int val in Enum.GetValues(typeof(TypeKind)))
      {
        if (max < val)
        {
          max = val;
        }
      }

      PCheck.Assert(max < 50);

      int[] ret = new int[max + 1];

      // init min weight
      for (int i = 0; i < ret.Length; i++)
      {
        ret[i] = Int32.MinValue;
      }

      ret[(int)TypeKind.Byte] = 257;
      ret[(int)TypeKind.Int16] = 258;
      ret[(int)TypeKind.Int32] = 259;
      ret[(int)TypeKind.Int64] = 260;
      ret[(int)TypeKind.Double] = 261;
      ret[(int)TypeKind.Decimal] = 262;
      ret[(int)TypeKind.Guid] = 262;

      return ret;

    }

  }
}
