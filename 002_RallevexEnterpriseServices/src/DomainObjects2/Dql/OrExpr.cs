/*
 * Maps an or node to DQCondition.Or, passing the two operands as a two-element array. The
 * OrParamBinExpr base and Priorties[11] decide how it groups.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	/// <summary>
	/// Or 表达式。
	/// </summary>
	internal sealed class OrExpr
		:
		OrParamBinExpr,
		IExpression
	{
		/* .Ctors */

		public OrExpr( IExpression left, IExpression right )
			: base( left, right, Priorties[ 11 ] )
		{
		}

		/* .Methods */

		protected override IDQExpression doBuild( IDQExpression left, IDQExpression right )
		{
			return DQCondition.Or( new IDQExpression[] { left, right } );
		}
	}
}
