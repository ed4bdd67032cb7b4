/*
 * Wraps one date expression as the weekday-number function. Build turns the inner expression into
 * SQL and wraps it in WeekdayFunc, the hash visitor writes it as DATEPART(weekday,...), and Clone
 * deep-copies the inner expression.
 */
using System;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{

	/// <summary>
	/// SELECT DATEPART(weekday, DateTime)
	/// </summary>
	[Serializable]
	public sealed class WeekdayFuncExpression : CompoundExpressionBase, IDQExpression
	{
		public WeekdayFuncExpression(IDQExpression innerExpr)
			: base(innerExpr)
		{
		}

		#region IDQExpression Members


		public ISqlDom Build(JoinManager joinMan)
		{
			return new WeekdayFunc(Inner.Build(joinMan));
		}

		public void Accept(IDQueryDomVisitor visitor)
		{
			visitor.VisitWeekday(this);
		}

		public object Clone()
		{
			return new WeekdayFuncExpression((IDQExpression)Inner.Clone());
		}

		/// <summary>
		/// The weekday comes back as a number, so the expression's type is Int32.
		/// </summary>
		public Type ExpressionType
		{
			get
			{
				return typeof(Int32);
			}
		}

		#endregion
	}

}
