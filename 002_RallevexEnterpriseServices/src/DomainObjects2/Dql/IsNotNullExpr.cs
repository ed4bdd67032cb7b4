/*
 * Unary node whose doBuild wraps the one converted operand in DQCondition.IsNotNull; the operand
 * itself is held by the UnaryExpr base.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	internal sealed class IsNotNullExpr
		:
		UnaryExpr,
		IExpression
	{
		/* .Ctors */

		public IsNotNullExpr( IExpression expr )
			: base( expr )
		{
		}

		/* .Methods */

		protected override IDQExpression doBuild( IDQExpression dqExpr )
		{
			return DQCondition.IsNotNull( dqExpr );
		}
	}
}
