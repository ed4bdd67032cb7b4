/*
 * Supplies the Not In results to ListExprBase. A single subquery becomes
 * DQCondition.NotInSubQuery, and a value list becomes DQCondition.NotInList around the tested
 * expression.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	/// <summary>
	/// Not In 表达式。
	/// </summary>
	internal sealed class NotInExpr
		:
		ListExprBase,
		IExpression
	{
		/* .Ctors */

		public NotInExpr( IExpression expr, IExpression[] list )
			: base( expr, list )
		{
		}

		/* .Methods */

		protected override IDQExpression BuildSubQuery( IDQExpression expr, DQueryDom query )
		{
			return DQCondition.NotInSubQuery( expr, query );
		}

		protected override IDQExpression BuildList( IDQExpression expr, IDQExpression[] expressions )
		{
			return DQCondition.NotInList( expr, expressions );
		}
	}
}
