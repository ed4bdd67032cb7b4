/*
 * Represents a column, optionally qualified by a table alias, that renders as alias.column in
 * generated SQL and compares by value.
 */
using System;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// 列引用
    /// </summary>
    [Serializable]
    public sealed class ColumnRef : ISqlDom
    {
        /// <summary>
        /// 创建列引用
        /// </summary>
        /// <param name="column">列名</param>
        public ColumnRef(string column) : this(column, null)
        {
        }

        /// <summary>
        /// 创建列引用
        /// </summary>
        /// <param name="column">列名</param>
        /// <param name="tableAlias">表别名</param>
        public ColumnRef(string column, string tableAlias)
        {
            mTableAlias = tableAlias;
            mColumn = column;
        }

        private readonly string mTableAlias;
        private readonly string mColumn;

        /// <summary>
        /// 表别名
        /// </summary>
        public string TableAlias
        {
            get { return mTableAlias; }
        }

        public string Column
        {
            get { return mColumn; }
        }

        public BuildStates Build(BuildContext context)
        {
            // A null alias and an empty alias both render an unqualified column.
            if (!string.IsNullOrEmpty(TableAlias))
            {
                context.AppendDBObject(TableAlias);
                context.Append(".");
            }
            context.AppendDBObject(Column);
            return BuildStates.None;
        }

        public override bool Equals(object obj)
        {
            ColumnRef iObj = obj as ColumnRef;
            if (iObj == null) return base.Equals(obj);

            // An object that is not a ColumnRef falls back to object equality; otherwise both
            // names are compared with string equality, so a null alias and an empty alias count as
            // different even though they build the same SQL.
            return Column == iObj.Column && TableAlias == iObj.TableAlias;
        }

        public override int GetHashCode()
        {
            // Hashing requires a non-null Column; the alias hash is added only when an alias is
            // present, so ColumnRefs that are equal always produce equal sums.
            int v = Column.GetHashCode();
            if (TableAlias != null) v += TableAlias.GetHashCode();

            return v;
        }
    }
}
