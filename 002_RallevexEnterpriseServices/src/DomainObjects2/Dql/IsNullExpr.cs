/*
 * Unary node for "is null": doBuild passes the single DQuery operand to DQCondition.IsNull, and
 * the operand is stored by the UnaryExpr base class.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	/// <summary>
	/// Is null 表达式。
	/// </summary>
	internal sealed class IsNullExpr
		:
		UnaryExpr,
		IExpression
	{
		/* .Ctors */

		public IsNullExpr( IExpression expr )
			: base( expr )
		{
		}

		/* .Methods */

		protected override IDQExpression doBuild( IDQExpression dqExpr )
		{
			return DQCondition.IsNull( dqExpr );
		}
	}
}
