/*
 * Builds a GROUP BY clause from a comma-separated expression collection, with an optional ALL
 * keyword. With no expressions it writes nothing and returns NoContent, so callers can leave the
 * clause out.
 */
using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// SQL查询语句的GROUP BY子句
    /// <para>参看SqlDom用法介绍\示例SqlDom示例:WhereGroupByDom</para>
    /// </summary>
    [Serializable]
    public class GroupByDom: ISqlDom
    {
        #region ISqlDom Members
        public BuildStates Build(BuildContext context)
        {
            if (Expressions.Count == 0) return BuildStates.NoContent;

            context.Append("GROUP BY ");
            if (All) context.Append("ALL ");
            // For example, with All set and expressions a and b, the output is GROUP BY ALL a, b,
            // given that each expression renders as its name.
            Expressions.Build(context);

            return BuildStates.None;
        }
        #endregion 

        #region Properties
        /// <summary>
        /// [ ALL ]
        /// </summary>
        public bool All
        {
            get { return mAll; }
            set { mAll = value; }
        }


        /// <summary>
        /// Sql语句Group By子句的所有Sql表达式
        /// </summary>
        public SqlExpressionCollection Expressions
        {
            get { return mExpressions; }
        }
        #endregion 

        private bool mAll;
        private readonly SqlExpressionCollection mExpressions = new SqlExpressionCollection(", ");
    }
}
