/*
 * Defines negatable condition nodes of the query tree. DQNotableCondition stores the Not flag and
 * the tested expression, which it checks with IsNotNullA, and always reports bool as its type.
 * DQBetweenCondition adds low and high bounds, and every operation on it handles the expression,
 * Low and High in that order.
 */
using System;

using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
	[Serializable]
	public abstract class DQNotableCondition
	{
		private readonly bool mNot;
		private readonly IDQExpression mExpression;

		protected DQNotableCondition(bool not, IDQExpression expression)
		{
			expression.IsNotNullA("expression");

			mNot = not;
			mExpression = expression;
		}

		public bool Not
		{
			get
			{
				return mNot;
			}
		}

		public IDQExpression Expression
		{
			get
			{
				return mExpression;
			}
		}

		public System.Type ExpressionType
		{
			get
			{
				return typeof(bool);
			}
		}
	}

	[Serializable]
	public sealed class DQBetweenCondition : DQNotableCondition, IDQExpression, ICloneable, IDQueryDom
	{
		private readonly IDQExpression mLow;
		private readonly IDQExpression mHigh;

		public DQBetweenCondition(bool not, IDQExpression expr, IDQExpression low, IDQExpression high)
			: base(not, expr)
		{
			mLow = low;
			mHigh = high;
		}

		public IDQExpression Low
		{
			get
			{
				return mLow;
			}
		}

		public IDQExpression High
		{
			get
			{
				return mHigh;
			}
		}

		public object Clone()
		{
			// Each of the three children is cloned and cast back to IDQExpression, and the Not
			// flag is carried over unchanged.
			return new DQBetweenCondition(Not, (IDQExpression)Expression.Clone(), (IDQExpression)Low.Clone(), (IDQExpression)High.Clone());
		}

		public void Accept(IDQueryDomVisitor visitor)
		{
			visitor.VisitBetweenAnd(this);
		}

		public void ResolveJoin(JoinManager joinMan)
		{
			// The same JoinManager is handed to the expression and both bounds, so all three work
			// against one manager.
			Expression.ResolveJoin(joinMan);
			Low.ResolveJoin(joinMan);
			High.ResolveJoin(joinMan);
		}

		public Rallevex.EnterpriseServices.SqlDoms.ISqlDom Build(JoinManager joinMan)
		{
			// The SQL BetweenCondition takes the Not flag last, after the built expression and
			// bounds.
			return new Rallevex.EnterpriseServices.SqlDoms.BetweenCondition(Expression.Build(joinMan), Low.Build(joinMan), High.Build(joinMan), Not);
		}
	}
}
