/*
 * Binary DQL nodes that turn into DQuery expressions. OrParamBinExpr builds both sides against a
 * DqlContext; when either side builds to null it returns the other side alone, so only a pair of
 * non-null sides reaches the subclass's doBuild.
 */
using System;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	internal abstract class OrParamBinExpr : BinExprBase
	{
		protected OrParamBinExpr(IExpression left, IExpression right, int priority)
			: base(left, right, priority)
		{
		}

		public IDQExpression Build(DqlContext context)
		{
			IDQExpression leftDom = Left.Build(context);
			IDQExpression rightDom = Right.Build(context);
			// If both sides build to null the result is null, so the absence travels up to the
			// enclosing node.
			if (leftDom == null)
				return rightDom;
			else if (rightDom == null)
				return leftDom;
			else
				return doBuild(leftDom, rightDom);
		}
		protected abstract IDQExpression doBuild(IDQExpression left, IDQExpression right);
	}

	internal sealed class AndExpr : OrParamBinExpr, IExpression
	{
		public AndExpr(IExpression left, IExpression right)
			: base(left, right, Priorties[(Int32)Operator.And])
		{
		}

		protected override IDQExpression doBuild(IDQExpression left, IDQExpression right)
		{
			return DQCondition.And(left, right);
		}
	}

	internal sealed class DivExpr : AndParamBinExpr, IExpression
	{
		public DivExpr(IExpression left, IExpression right)
			: base(left, right, Priorties[(Int32)Operator.Div])
		{
		}

		protected override IDQExpression doBuild(IDQExpression left, IDQExpression right)
		{
			return DQExpression.Divide(left, right);
		}
	}

}
