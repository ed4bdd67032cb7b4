/*
 * Turns one mapped field of a domain object into column definitions on a TableDef. Parse makes one
 * ColumnDef per physical column of the field, taking the name from the field's SQL column
 * expression and the type from its converter. It then applies a fixed chain of adjustments, adds
 * the column unless the table already has that name, and finally names any index or unique
 * constraint after the table and column. Fields flagged NoColumn produce nothing.
 */
using System.Data;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DataDictionary
{
    /// <summary>
    /// 将DomainObjects中映射属性的字段解释为表定义
    /// </summary>
    internal static class DmoFieldParsers
    {
        /// <summary>
        /// Sets key flags after the attribute merge in Parse, so a key column always ends up
        /// non-null whatever the attribute supplied.
        /// </summary>
        private static void ParseKey(IDmoFieldInfo field, ColumnDef metaCol)
        {
            if ((field.Kind & DmoFieldKind.IsKey) == DmoFieldKind.IsKey)
            {
                metaCol.IsKey = true;
                metaCol.AllowNull = false;
            }

            // Assigned on every call, so only a field whose Kind is exactly identitykey becomes an
            // identity column; any other kind resets it to false.
            metaCol.IsIdentity = field.Kind == DmoFieldKind.identitykey;
        }


        /// <summary>
        /// Duplicates are matched on physical name and the first column added wins; the later
        /// ColumnDef is silently dropped.
        /// </summary>
        private static void AddColumn(TableDef table, ColumnDef col)
        {
            // 如果字段常规一对多时， 添加第二个该字段， 可能重复了
            if(table.Columns.Contains(col.PhyName))
                return;

            table.Columns.Add(col);
        }

        public static void Parse(TableDef table, IDmoFieldInfo field)
        {
            // 不上数据的列也无定义
            if ((field.ActionFlags & DmoFieldActionFlags.NoColumn) != 0)
                return;

            // colPos goes to both GetColumnRef and GetDBType, so a field mapping 2 columns yields
            // two ColumnDefs, each with its own name and type.
            for (int colPos = 0; colPos < field.MappedColumns; colPos++)
            {
                ColumnDef col = new ColumnDef(GetColumnRef(field, colPos).Column,
                                              field.TypeConverter.GetDBType(colPos));


                // 如果类型是DateTime，数据库中它只精确到分钟，所以自动调整为
                // SqlDbType.SmallDateTime类型
                AdjustDateTime(col);

                AdjustLookupValue(field, col);

                // *最后调整*，这样调整时会去覆盖用户通过属性指定的各种限制
                AdjustByDbColumn(field, col);
                // Row-version and key flags run after AdjustByDbColumn, so their AllowNull = false
                // overrides whatever the merge wrote.
                AdjustRowVersion(field, col);
                ParseKey(field, col);

                // 最后添加
                AddColumn(table, col);
                // Naming runs after AddColumn because the names need the table's physical name.
                AdjuestIndexName(table, col);
                AdjuestUniqueName(table, col);
            }
        }

        /// <summary>
        /// Produces names like "UQ_Orders_CustId" for table Orders and column CustId; the assertion
        /// requires that no name was set before.
        /// </summary>
        private static void AdjuestUniqueName(TableDef table, ColumnDef col)
        {
            if (col.Unique != null)
            {
                PCheck.Assert(col.Unique.DBName == null);
                col.Unique.DBName = "UQ_" + table.PhyName + "_" + col.PhyName;
            }
        }

        /// <summary>
        /// Produces "IDX_Orders_CustId" for the same example; an index object must carry a real
        /// IndexType, not None.
        /// </summary>
        private static void AdjuestIndexName(TableDef table, ColumnDef col)
        {
            if (col.Index != null)
            {
                PCheck.Assert(col.Index.DBName == null);
                PCheck.Assert(col.Index.IndexType != IndexType.None);
                col.Index.DBName = "IDX_" + table.PhyName + "_" + col.PhyName;
            }
        }

        /// <summary>
        /// Compares type descriptors for equality, so only a property declared exactly as
        /// LookupValue gets the 0 default.
        /// </summary>
        private static void AdjustLookupValue(IDmoFieldInfo field, ColumnDef col)
        {
            // 字段属性类型为LookupValue时，自动默认一个0 default..
            if (field.FieldType == TypeDesc.Get(typeof(LookupValue)))
                col.DefaultValue = 0;
        }

        /// <summary>
        /// Decided by the column's .NET type kind, not by the SQL type the converter chose.
        /// </summary>
        private static void AdjustDateTime(ColumnDef col)
        {
            if (col.Meta.DotNetType.Kind == TypeKind.DateTime)
                col.Meta.SqlDbType = SqlDbType.SmallDateTime;
        }

        private static void AdjustRowVersion(IDmoFieldInfo field, ColumnDef col)
        {
            if (field.Kind == DmoFieldKind.rowVersion)
            {
                col.AllowNull = false;
                col.DefaultValue = 0;
            }
        }


        /// <summary>
        /// A field without a DB column attribute keeps the defaults set so far.
        /// </summary>
        private static void AdjustByDbColumn(IDmoFieldInfo field, ColumnDef col)
        {
            DBColumnAttributeBase c = field.GetDbColumn();
            if (c != null)
                c.Merge(col);
        }

        /// <summary>
        /// Builds the column expression with empty join context; any field that does not resolve to
        /// a plain ColumnRef fails the assertion, so such fields must be flagged NoColumn.
        /// </summary>
        private static ColumnRef GetColumnRef(IDmoFieldInfo field, int colIndex)
        {
            ColumnRef cr = field.FieldSqlCreator.BuildColumnExpression(
                JoinManager.Empty, JoinAlias.Empty, colIndex) as ColumnRef;
            PCheck.Assert(cr != null, "Internal error: field.ActionFlags应该标记NoColumn, {0}/{1}",
                          field.DmoClass.FullName, field.Name);
            return cr;
        }
    }

}
