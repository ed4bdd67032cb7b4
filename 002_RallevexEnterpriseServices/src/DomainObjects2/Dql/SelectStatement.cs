/*
 * Parsed SELECT statement, the tree DqlCompiler returns; Build turns it into a DQueryDom for one
 * DqlContext. FROM is built first because DQueryDom is constructed from it. Distinct, range,
 * columns, WHERE and HAVING conditions, ORDER BY and GROUP BY are then copied in. Columns, ORDER
 * BY and GROUP BY start as empty containers; FROM, WHERE, HAVING and range stay null unless set.
 */
using System;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	internal class SelectStatement : IStatement
	{

		private readonly IList<ColumnGenerator> mColumns = new List<ColumnGenerator>();
		internal System.Collections.Generic.IList<ColumnGenerator> Columns
		{
			get
			{
				return mColumns;
			}
		}

		private FromPart mFrom;
		internal FromPart From
		{
			get => mFrom;
			set => mFrom = value;
		}

		private IExpression mWhere;
		internal IExpression Where
		{
			get => mWhere;
			set => mWhere = value;
		}

		private IExpression mHaving;
		internal IExpression Having
		{
			get => mHaving;
			set => mHaving = value;
		}

		private readonly OrderByPart mOrderBy = new OrderByPart();
		internal OrderByPart OrderBy
		{
			get
			{
				return mOrderBy;
			}
		}

		private readonly GroupByPart mGroupBy = new GroupByPart();
		internal GroupByPart GroupBy
		{
			get
			{
				return mGroupBy;
			}
		}

		private bool mDistinct;
		internal bool Distinct
		{
			get => mDistinct;
			set => mDistinct = value;
		}

		private RangePart mRange;
		internal RangePart Range
		{
			get => mRange;
			set => mRange = value;
		}


		public DQueryDom Build(DqlContext context)
		{
			DQueryDom dom = new DQueryDom(BuildFrom(context));
			dom.Distinct = Distinct;
			if (Range != null)
			{
				dom.Range = Range.Build(context);
			}
			foreach (ColumnGenerator column in Columns)
			{
				dom.Columns.Add(column.Build(context));
			}
			BuildDQConditionDom(dom.Where, Where, context);
			BuildDQConditionDom(dom.Having, Having, context);
			OrderBy.Build(dom, context);
			GroupBy.Build(dom, context);
			return dom;
		}

		private DQFromDom BuildFrom(DqlContext context)
		{
			// From is used without a null check, so it must be set before Build.
			return From.Build(context);
		}


		/// <summary>
		/// A missing clause, or one whose expression builds to null, adds no condition and leaves
		/// that group of the DQueryDom empty.
		/// </summary>
		private static void BuildDQConditionDom(DQGroupCondition dom, IExpression expr, DqlContext context)
		{
			if (expr == null)
				return;

			IDQExpression condition = expr.Build(context);
			if (condition != null)
			{
				dom.Conditions.Add(condition);
			}
		}
	}
}
