/*
 * Comparison nodes for > and >=, plus the base for single-operand nodes. UnaryExpr builds its
 * child first and returns null when the child builds to null, so doBuild only ever sees a real
 * DQuery expression. GroupExpr marks parentheses for the parser's priority rewrite and adds
 * nothing to the built tree.
 */
using System;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	internal sealed class GreaterExpr : AndParamBinExpr, IExpression
	{
		public GreaterExpr(IExpression left, IExpression right)
			: base(left, right, Priorties[(Int32)Operator.Greater])
		{ }

		protected override IDQExpression doBuild(IDQExpression left, IDQExpression right)
		{
			return DQExpression.GreaterThan(left, right);
		}
	}

	internal sealed class GreaterOrEqualExpr : AndParamBinExpr, IExpression
	{
		public GreaterOrEqualExpr(IExpression left, IExpression right)
			: base(left, right, Priorties[(Int32)Operator.Greater])
		{
		}

		protected override IDQExpression doBuild(IDQExpression left, IDQExpression right)
		{
			return DQExpression.GreaterThanOrEqual(left, right);
		}
	}

	internal abstract class UnaryExpr : IExpression
	{
		public IExpression Expr
		{
			get
			{
				return mExpr;
			}
		}

		private readonly IExpression mExpr;

		protected abstract IDQExpression doBuild(IDQExpression dqExpr);

		protected UnaryExpr(IExpression expr)
		{
			mExpr = expr;
		}

		public IDQExpression Build(DqlContext context)
		{
			IDQExpression dqExpr = this.Expr.Build(context);
			if (dqExpr == null)
				return null;
			return doBuild(dqExpr);
		}
	}
	internal sealed class GroupExpr : UnaryExpr
	{
		public GroupExpr(IExpression expr)
			: base(expr)
		{
		}

		protected override IDQExpression doBuild(IDQExpression dqExpr)
		{
			// Nesting in the built tree already fixes the order of evaluation, so the child is
			// returned as is.
			return dqExpr;
		}
	}
}
