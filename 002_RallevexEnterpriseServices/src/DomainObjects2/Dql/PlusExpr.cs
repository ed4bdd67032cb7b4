/*
 * Maps an addition node to DQExpression.Add. Priorties[6] is its precedence entry, and doBuild
 * keeps the left, right order of the operands.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	/// <summary>
	/// 带有加号的表达式。
	/// </summary>
	internal sealed class PlusExpr
		:
		AndParamBinExpr,
		IExpression
	{
		/* .Ctors */

		public PlusExpr( IExpression left, IExpression right )
			: base( left, right, Priorties[ 6 ] )
		{
		}

		/* .Methods */

		protected override IDQExpression doBuild( IDQExpression left, IDQExpression right )
		{
			return DQExpression.Add( left, right );
		}
	}
}
