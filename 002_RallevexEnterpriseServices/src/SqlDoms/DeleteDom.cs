/*
 * Represents a DELETE statement made of a FROM clause and an optional WHERE clause. The string
 * constructor wraps a single table name in a FromDom. Build writes DELETE, then the FROM clause,
 * then the WHERE clause, but the WHERE clause only when it holds at least one condition.
 */
using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// DELETE语句节点
    /// <para>参看SqlDom用法介绍\示例SqlDom示例:DeleteDom</para>
    /// </summary>
    [Serializable]
    public class DeleteDom : ISqlDom
    {
        private WhereDom mWhere = new WhereDom();
        private readonly FromDom mFrom;

        public DeleteDom(string table):this(CreateFromDom(table))
        {            
        }

        private static FromDom CreateFromDom(string table)
        {
            var from = new FromDom { new TableTableSource(table) };
            return from;
        }

        internal DeleteDom(FromDom from)
        {
            mFrom = from;
        }

        /// <summary>
        /// DELETE语句From子句
        /// </summary>
        public FromDom From
        {
            get { return mFrom; }
        }

        /// <summary>
        /// DELETE语句Where子句
        /// </summary>
        public WhereDom Where
        {
            get { return mWhere; }
            set { mWhere = value; }
        }

        #region ISqlDom Members
        public BuildStates Build(BuildContext context)
        {
            context.Append("DELETE ");
            From.Build(context);
            // Where can be replaced through its setter, so it must not be null here; when its
            // group is empty, the separating space is skipped as well.
            if (Where.Conditions.Count > 0)
            {
                context.Append(" ");
                Where.Build(context);
            }
            return BuildStates.None;
        }
        #endregion
    }
}
