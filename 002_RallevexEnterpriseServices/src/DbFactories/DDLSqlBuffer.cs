/*
 * Builds SQL Server DDL text for one table: index creation and dropping, and column definitions
 * with type, nullability and optional default, identity and unique constraints. It extends
 * SqlBuffer, so identifiers are bracketed through AppendIdentify, lists go through Join, and
 * optional clauses go through SpaceAppend, which drops the space when nothing follows. Statements
 * begun with NewLine land on separate lines, so several calls build up one script in the buffer,
 * which ToString reads out.
 */
namespace Rallevex.EnterpriseServices.DbFactories
{
    using Rallevex.EnterpriseServices.DataDictionary;
    using Rallevex.Utils;
    using Rallevex.Utils.Data;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;

    internal sealed class DDLSqlBuffer : SqlBuffer
    {
        /// <summary>
        /// Table that every statement targets; AppendTableName writes its physical name.
        /// </summary>
        private readonly TableDef mTbl;

        public DDLSqlBuffer(TableDef tbl)
        {
            mTbl = tbl;
        }

        /// <summary>
        /// Going from clustered to a Normal index emits a drop and then a create; every other
        /// change emits a single create with drop_existing = on, which replaces the existing index
        /// of that name in place. The option is appended after CreateIndex so that it follows the
        /// column and include lists.
        /// </summary>
        public void ReCreateIndex(IndexDef dbIdx, IndexDef newIdx)
        {
            if (IsConvertToNonClusteredIndex(dbIdx, newIdx))
            {
                DropIndex(dbIdx);
            }
            CreateIndex(newIdx);
            if (!IsConvertToNonClusteredIndex(dbIdx, newIdx))
            {
                Append(" with (drop_existing = on)");
            }
        }

        public void CreateIndex(IndexDef index)
        {
            // Example: a clustered index IX on T with columns A ascending and B descending,
            // including C, gives create clustered index [IX] on [T] ([A] asc, [B] desc)
            // include([C]).
            NewLine("create ");
            if (index.IndexType == IndexType.Clustered)
                Append("clustered ");
            Append("index ");
            AppendIdentify(index.PhyName);
            Append(" on ");
            AppendTableName();
            Append(" (");
            Join(index.Columns, AppendIndexColumn, ", ");
            Append(')');
            if (index.Includes.Count > 0)
            {
                Append(" include(");
                Join(index.Includes, AppendIdentify, ", ");
                Append(')');
            }
        }

        private void AppendIndexColumn(IndexColumnDef idxCol)
        {
            AppendIdentify(idxCol.ColName);
            AppendSpace();
            Append(idxCol.IsDesc ? "desc" : "asc");
        }

        public void DropIndex(IndexDef index)
        {
            NewLine("drop index ");
            AppendIdentify(index.PhyName);
            Append(" on ");
            AppendTableName();
        }

        public void AppendColumnDefinitions(IEnumerable<ColumnDef> columns)
        {
            Join(columns, x => AppendColumnDefinition(x, false), ", ");
        }

        /// <summary>
        /// With excludeConstraint true, only name, type and nullability are written; otherwise
        /// default, identity and unique follow in that order, each preceded by a space only when it
        /// writes something, e.g. [Id] Int not null identity.
        /// </summary>
        public void AppendColumnDefinition(ColumnDef col, bool excludeConstraint = false)
        {
            AppendIdentify(col.PhyName);
            AppendSpace();
            AppendDbType(col.Meta);
            AppendSpace();
            AppendNullable(col);
            if (!excludeConstraint)
            {
                SpaceAppend(AppendDefault, col);
                SpaceAppend(AppendIdentity, col);
                SpaceAppend(AppendUnique, col);
            }
        }

        public void AppendTableName()
        {
            AppendIdentify(mTbl.PhyName);
        }

        private void AppendNullable(ColumnDef col)
        {
            Append(col.AllowNull ? "null" : "not null");
        }

        private void AppendIdentity(ColumnDef col)
        {
            if (col.IsIdentity)
                Append("identity");
        }

        private void AppendUnique(ColumnDef col)
        {
            if (col.Unique != null)
            {
                Append("constraint ");
                Append(col.Unique.PhyName);
                AppendSpace();
                Append("unique");
            }
        }

        private void AppendDefault(ColumnDef col)
        {
            if (col.Default != null)
            {
                Append("constraint ");
                Append(col.Default.PhyName);
                Append(" default ");
                AppendConstValue(col.Default.Value);
            }
        }

        /// <summary>
        /// True only for Clustered to Normal; other IndexType combinations are not treated as this
        /// case.
        /// </summary>
        private static bool IsConvertToNonClusteredIndex(IndexDef dbIdx, IndexDef newIdx)
        {
            return dbIdx.IndexType == IndexType.Clustered && newIdx.IndexType == IndexType.Normal;
        }

        /// <summary>
        /// Writes the SqlDbType enum name, then a size suffix: none for fixed-size types, (length)
        /// for character and binary types, and (precision, scale) for Decimal. NVarChar with length
        /// 50 gives NVarChar(50); Decimal with 18 and 2 gives Decimal(18, 2). Any other type goes
        /// to PCheck.Fail, and the throw after it ends the method.
        /// </summary>
        private void AppendDbType(MetaType meta)
        {
            var sqlType = meta.SqlDbType;
            Append(sqlType);
            switch (sqlType)
            {
                case SqlDbType.BigInt:
                case SqlDbType.Bit:
                case SqlDbType.DateTime:
                case SqlDbType.Float:
                case SqlDbType.Image:
                case SqlDbType.Int:
                case SqlDbType.Money:
                case SqlDbType.NText:
                case SqlDbType.Real:
                case SqlDbType.UniqueIdentifier:
                case SqlDbType.SmallDateTime:
                case SqlDbType.SmallInt:
                case SqlDbType.SmallMoney:
                case SqlDbType.Text:
                case SqlDbType.TinyInt:
                    break;
                case SqlDbType.Binary:
                case SqlDbType.Char:
                case SqlDbType.NChar:
                case SqlDbType.NVarChar:
                case SqlDbType.VarBinary:
                case SqlDbType.VarChar:
                    Append("(");
                    int length = meta.Length;
                    Append(length.ToString(CultureInfo.InvariantCulture));
                    Append(")");
                    break;
                case SqlDbType.Decimal:
                    Append("(");
                    byte by = meta.Precision;
                    Append(by.ToString(CultureInfo.InvariantCulture));
                    mBuf.Append(", ");
                    by = meta.Scale;
                    Append(by.ToString(CultureInfo.InvariantCulture));
                    Append(")");
                    break;
                default:
                    PCheck.Fail("不支持Sql Server的'{0}'数据类型", sqlType);
                    throw new ApplicationException("Internal error: e809b04a-a4d6-4b1e-8a66-9d6f3bca6b54");
            }
        }
    }
}
