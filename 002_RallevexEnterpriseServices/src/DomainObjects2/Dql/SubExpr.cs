/*
 * Maps a subtraction node to DQExpression.Subtract. Priorties[7] gives its precedence, and the
 * left operand is the minuend.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	/// <summary>
	/// 带有减号的表达式。
	/// </summary>
	internal sealed class SubExpr
		:
		AndParamBinExpr,
		IExpression
	{
		/* .Ctors */

		public SubExpr( IExpression left, IExpression right )
			: base( left, right, Priorties[ 7 ] )
		{
		}

		/* .Methods */

		protected override IDQExpression doBuild( IDQExpression left, IDQExpression right )
		{
			return DQExpression.Subtract( left, right );
		}
	}
}
