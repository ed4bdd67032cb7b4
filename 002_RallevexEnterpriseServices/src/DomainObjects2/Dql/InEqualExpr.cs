/*
 * Maps a not-equal node to DQExpression.InEQ. The left and right operands and the priority
 * Priorties[0] are handed to the AndParamBinExpr base, and doBuild combines two DQuery
 * expressions.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	/// <summary>
	/// 不等于判断。
	/// </summary>
	internal sealed class InEqualExpr
		:
		AndParamBinExpr,
		IExpression
	{
		/* .Ctors */

		public InEqualExpr( IExpression left, IExpression right )
			: base( left, right, Priorties[ 0 ] )
		{
		}

		/* .Methods */

		protected override IDQExpression doBuild( IDQExpression left, IDQExpression right )
		{
			return DQExpression.InEQ( left, right );
		}
	}
}
