using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	/// <summary>
	/// Not 表达式。
	/// </summary>
	internal sealed class NotExpr
		:
		UnaryExpr
	{
		/* .Ctors */

		public NotExpr( IExpression expr )
			: base( expr )
		{
		}

		/* .Methods */

		protected override IDQExpression doBuild( IDQExpression dqExpr )
		{
			// Negates the condition built from the single operand.
			return DQCondition.Not( dqExpr );
		}
	}
}
