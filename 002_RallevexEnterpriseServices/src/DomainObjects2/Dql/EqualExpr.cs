/*
 * Equality node of the DQL tree. The constructor takes the Equal priority used by the parser's
 * precedence rewriting, and doBuild joins the two built sides with DQExpression.EQ.
 */
using System;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	internal sealed class EqualExpr : AndParamBinExpr, IExpression
	{
		public EqualExpr(IExpression left, IExpression right)
			: base(left, right, Priorties[(Int32)Operator.Equal])
		{
		}

		protected override IDQExpression doBuild(IDQExpression left, IDQExpression right)
		{
			return DQExpression.EQ(left, right);
		}
	}

}
