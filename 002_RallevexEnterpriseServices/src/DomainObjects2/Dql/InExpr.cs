/*
 * Supplies the In-specific results to ListExprBase. A single subquery becomes
 * DQCondition.InSubQuery, and a plain value list becomes DQCondition.InList, with the tested
 * expression as the first argument.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	/// <summary>
	/// In表达式。
	/// </summary>
	internal sealed class InExpr
		:
		ListExprBase,
		IExpression
	{
		/* .Ctors */

		public InExpr( IExpression expr, IExpression[] list )
			: base( expr, list )
		{
		}

		/* .Methods */

		protected override IDQExpression BuildSubQuery( IDQExpression expr, DQueryDom query )
		{
			return DQCondition.InSubQuery( expr, query );
		}

		protected override IDQExpression BuildList( IDQExpression expr, IDQExpression[] expressions )
		{
			return DQCondition.InList( expr, expressions );
		}
	}
}
