/*
 * Wraps one date expression as the weekday-name function. Build turns the inner expression into
 * SQL and wraps it in WeekdayNameFunc, the hash visitor writes it as DATENAME(weekday,...), and
 * Clone deep-copies the inner expression.
 */
using System;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{

	/// <summary>
	/// SELECT DATENAME(weekday, DateTime)
	/// </summary>
	[Serializable]
	public sealed class WeekdayNameFuncExpression : CompoundExpressionBase, IDQExpression
	{
		public WeekdayNameFuncExpression(IDQExpression innerExpr)
			: base(innerExpr)
		{
		}

		#region IDQExpression Members


		public ISqlDom Build(JoinManager joinMan)
		{
			return new WeekdayNameFunc(Inner.Build(joinMan));
		}

		public void Accept(IDQueryDomVisitor visitor)
		{
			visitor.VisitWeekdayName(this);
		}

		public object Clone()
		{
			return new WeekdayNameFuncExpression((IDQExpression)Inner.Clone());
		}

		/// <summary>
		/// The weekday comes back as a name, so the expression's type is string.
		/// </summary>
		public Type ExpressionType
		{
			get
			{
				return typeof(string);
			}
		}

		#endregion
	}

}
