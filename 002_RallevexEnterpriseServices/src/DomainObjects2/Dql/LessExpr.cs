/*
 * Maps a less-than node to DQExpression.LessThan. It uses the same Priorties[2] entry as
 * LessOrEqualExpr, and doBuild combines the two DQuery operands in left, right order.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	/// <summary>
	/// 小于判断。
	/// </summary>
	internal sealed class LessExpr
		:
		AndParamBinExpr,
		IExpression
	{
		/* .Ctors */

		public LessExpr( IExpression left, IExpression right )
			: base( left, right, Priorties[ 2 ] )
		{
		}

		/* .Methods */

		protected override IDQExpression doBuild( IDQExpression left, IDQExpression right )
		{
			return DQExpression.LessThan( left, right );
		}
	}
}
