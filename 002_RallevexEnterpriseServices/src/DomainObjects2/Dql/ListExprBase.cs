/*
 * Shared building step for In and Not In. Build converts each list item, drops items that convert
 * to null, and counts subqueries; subclasses supply only the final DQCondition call.
 */
using System.Collections.Generic;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	/// <summary>
	/// 表示 In 和 Not In表达式的共同部分。
	/// 作用只是为了构建表达式。
	/// </summary>
	internal abstract class ListExprBase
	{
		/* .Fields */

		private readonly IExpression mExpr;
		private readonly IExpression[] mList;

		/* .Ctors */

		protected ListExprBase( IExpression expr, IExpression[] list )
		{
			this.mExpr = expr;
			this.mList = list;
		}

		/* .Properties */

		public IExpression Expr
		{
			get { return this.mExpr; }
		}

		public IList<IExpression> List
		{
			get { return this.mList; }
		}

		/* .Methods */

		public IDQExpression Build( DqlContext context )
		{
			List<IDQExpression> list = new List<IDQExpression>();
			int subQueryCount = 0;

			// Items are converted before Expr, so an empty result returns null without building
			// the tested expression.
			for ( int i = 0; i < List.Count; i++ )
			{
				IExpression expr = List[ i ];
				IDQExpression dqExpr = expr.Build( context );

				if ( dqExpr == null )
					continue;

				list.Add( dqExpr );

				if ( (dqExpr is SubQueryExpression) )
					subQueryCount++;
			}

			if ( list.Count == 0 )
				return null;

			//包含子查询？只允许一个子查询。

			if ( subQueryCount > 0 )
			{
				// A subquery must be the only surviving item; for example, "x in (subquery, 1)"
				// throws, but a single subquery builds a subquery condition.
				if ( list.Count > 1 )
					throw new DqlBuildException( "In条件中只允许一个子查询" );

				return BuildSubQuery( Expr.Build( context ), ((SubQueryExpression)list[ 0 ]).Query );
			}

			//直接列表。

			return BuildList( Expr.Build( context ), list.ToArray() );
		}

		protected abstract IDQExpression BuildSubQuery( IDQExpression expression, DQueryDom query );

		protected abstract IDQExpression BuildList( IDQExpression expression, IDQExpression[] expressions );
	}
}
