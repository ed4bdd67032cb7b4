/*
 * Maps a less-or-equal node to DQExpression.LessThanOrEqual. It shares Priorties[2] with LessExpr,
 * so both operators take the same precedence when the parser orders them.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	/// <summary>
	/// 小于等于判断。
	/// </summary>
	internal sealed class LessOrEqualExpr
		:
		AndParamBinExpr,
		IExpression
	{
		/* .Ctors */

		public LessOrEqualExpr( IExpression left, IExpression right )
			: base( left, right, Priorties[ 2 ] )
		{
		}

		/* .Methods */

		protected override IDQExpression doBuild( IDQExpression left, IDQExpression right )
		{
			return DQExpression.LessThanOrEqual( left, right );
		}
	}
}
