using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	/// <summary>
	/// Not 表达式。The operand is kept as Right, so the parser's priorities put comparisons inside
	/// the Not and and/or outside it.
	/// </summary>
	internal sealed class NotExpr
		:
		BinExprBase,
		IExpression
	{
		/* .Ctors */

		public NotExpr( IExpression expr )
			: base( null, expr, Priorties[ (int)Operator.Not ] )
		{
		}

		/* .Methods */

		public IDQExpression Build( DqlContext context )
		{
			// Negates the condition built from the single operand; a null operand drops the Not.
			IDQExpression dqExpr = Right.Build( context );
			return dqExpr == null ? null : DQCondition.Not( dqExpr );
		}
	}
}
