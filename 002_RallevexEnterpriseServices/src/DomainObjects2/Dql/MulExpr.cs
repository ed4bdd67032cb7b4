/*
 * Maps a multiplication node to DQExpression.Multiply, with Priorties[8] as its precedence entry
 * and the two DQuery operands in left, right order.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	/// <summary>
	/// 乘表达式。
	/// </summary>
	internal sealed class MulExpr
		:
		AndParamBinExpr,
		IExpression
	{
		/* .Ctors */

		public MulExpr( IExpression left, IExpression right )
			: base( left, right, Priorties[ 8 ] )
		{
		}

		/* .Methods */

		protected override IDQExpression doBuild( IDQExpression left, IDQExpression right )
		{
			return DQExpression.Multiply( left, right );
		}
	}
}
