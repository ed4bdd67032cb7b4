/*
 * Builds a like condition as a DQLikeCondition from the two DQuery operands. The not flag fixed at
 * construction is passed through unchanged, and the priority comes from Priorties[16].
 */
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	/// <summary>
	/// Like 表达式。
	/// </summary>
	internal sealed class LikeExpr
		:
		AndParamBinExpr
	{
		/* .Fields */

		private readonly bool mNot;

		/* .Ctors */

		public LikeExpr( IExpression left, IExpression right, bool not )
			: base( left, right, Priorties[ 16 ] )
		{
			this.mNot = not;
		}

		/* .Methods */

		protected override IDQExpression doBuild( IDQExpression left, IDQExpression right )
		{
			return new DQLikeCondition( left, right, this.mNot );
		}
	}
}
