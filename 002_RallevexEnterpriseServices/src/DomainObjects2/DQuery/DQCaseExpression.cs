/*
 * Represents a SQL CASE expression in the domain query tree and turns it into a SQL DOM node. A
 * null case operand makes it a searched (logic) CASE built by SqlExpression.LogicCase; otherwise
 * it is a simple CASE built by SqlExpression.SimpleCase over that operand. ResolveJoin and Build
 * walk the same operand and branch expressions with one JoinManager, and ExpressionType coerces
 * the types of the branch results.
 */
using System;
using System.Linq;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
	[Serializable]
    public sealed class DQCaseExpression : IDQExpression
	{
        public DQCaseExpression(IDQExpression[] expressions)
            : this(null, expressions)
		{
		}
		/// <summary>
		/// A null caseExpr is allowed and selects the searched form; the array is stored as given,
		/// not copied.
		/// </summary>
		public DQCaseExpression(IDQExpression caseExpr, IDQExpression[] expressions)
		{
			mCaseExpr = caseExpr;
			mExpressions = expressions;
		}

        /// <summary>
        /// CASE expression具体表达式
        /// </summary>
        /// <remarks>
        /// <para>
        /// 例如:CASE xxx WHEN ... END中的的'xxx'
        /// </para>
        /// </remarks>
        public IDQExpression CaseExpr
		{
			get{return mCaseExpr;}
		}

        /// <summary>
        /// CASE具体表达式
        /// </summary>
        /// <remarks>
        /// <para>
        /// 例如:CASE xxx WHEN a THEN 1 ELSE 2 WHEN b THEN 3 END，其中'WHEN a THEN 1', 'ELSE 2', 'WHEN b THEN 3'就是表达式数组
        /// </para>
        /// </remarks>
        public IDQExpression[] Expressions
		{
			get{return mExpressions;}
		}

		#region IQueryExpression 成员

		public void ResolveJoin(JoinManager joinMan)
		{
			if( mCaseExpr!=null )
				mCaseExpr.ResolveJoin( joinMan );

			foreach( IDQExpression exp in mExpressions )
				exp.ResolveJoin( joinMan );
		}

        public ISqlDom Build(JoinManager joinMan)
        {
            ISqlDom[] oSqlExprs = new ISqlDom[mExpressions.Length];
            for (int i = 0; i < oSqlExprs.Length; i++)
                oSqlExprs[i] = mExpressions[i].Build(joinMan);

            // The branch array is built first in both forms; only the simple form also builds the
            // case operand.
            if (IsLogic)
                return SqlExpression.LogicCase(oSqlExprs);
            else
                return SqlExpression.SimpleCase(mCaseExpr.Build(joinMan), oSqlExprs);
        }

        /// <summary>
		/// 克隆
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
            // The case operand is cloned, but the array clone copies only references, so the clone
            // shares its branch expressions with this instance.
            IDQExpression oCaseExpr = mCaseExpr;
            if (oCaseExpr != null)
                oCaseExpr = (IDQExpression)oCaseExpr.Clone();

            return new DQCaseExpression(
                oCaseExpr,
				(IDQExpression[])mExpressions.Clone());
		}

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitCase(this);
        }
        #endregion 

        #region IExpression

        public Type ExpressionType
        {
            get
            {
                if (!IsLogic)
                {
                    return DmoHelper.Coercion(Expressions);
                }
                else
                {
                    // In the searched form the array alternates condition and result, so odd
                    // indexes hold results; e.g. with five items, indexes 1 and 3 are kept and
                    // index 4, the trailing else, is added because the length is odd.
                    var expList = mExpressions.Where((expr, i) => !(i % 2 == 0)).ToList();
                    if ((mExpressions.Length % 2) != 0)
                    {
                        expList.Add(mExpressions.Last());
                    }
                    return DmoHelper.Coercion(expList.ToArray());
                }
            }
        }

        #endregion

        #region 私有属性
        bool IsLogic
        {
            get
            {
                return CaseExpr == null;
            }
        }
        #endregion

		#region 成员
		readonly IDQExpression mCaseExpr;
		readonly IDQExpression[] mExpressions;
		#endregion
	}
}
