/*
 * Builds a text key for a query tree by walking it as a visitor. As it goes, it appends keywords,
 * operators, aliases, field names and quoted values to one DQueryDomHash, in the order the tree is
 * walked. Two trees that append the same sequence get equal keys, so every part that changes a
 * query's result or paging must write something, and brackets and keywords keep different shapes
 * apart. Children are reached through their own Accept methods, which call back into the matching
 * Visit method. A raw snippet expression throws NotCacheableException, which stops the whole walk
 * and leaves the query without a key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
	internal sealed partial class DQueryHashVisitor : IDQueryDomVisitor
	{
		/// <summary>
		/// The one key this visitor fills; Extensions.GetQueryHash makes a new visitor for each
		/// call, so keys of different queries never mix.
		/// </summary>
		private readonly DQueryDomHash mHash = new DQueryDomHash();

		public DQueryDomHash Hash
		{
			get { return mHash; }
		}

		public void VisitLenFunction(DQLenFunction expr)
		{
			Hash.Append("LEN(");
			expr.Inner.Accept(this);
			Hash.Append(")");
		}

		/// <summary>
		/// The literal text is appended as it stands, with no quoting.
		/// </summary>
		public void VisitLiteral(DQLiteralExpression expression)
		{
			Hash.Append(expression.Literal);
		}

		public void VisitBinaryOperation(BinaryOperationExpression expression)
		{
			// Operands bracket the operator in the key, so a = b and b = a produce different keys, and
			// brackets keep the grouping: (a + 1) * 2 is not a + (1 * 2).
			Hash.Append("(");
			expression.Left.Accept(this);
			Hash.Append(SqlBinaryOperatorExpression.SqlBinaryOperatorToString(expression.Operator));
			expression.Right.Accept(this);
			Hash.Append(")");
		}

		/// <summary>
		/// A count with no inner expression gives COUNT(), and a distinct count of x gives
		/// COUNT(DISTINCT followed by x's part and the closing bracket.
		/// </summary>
		public void VisitCount(CountExpression expression)
		{
			Hash.Append("COUNT(");
			if (expression.Distinct)
				Hash.Append("DISTINCT");
			if (expression.InnerExpr != null)
				expression.InnerExpr.Accept(this);
			Hash.Append(")");
		}

		/// <summary>
		/// The date part is appended before the two operands, so the same operands with a different
		/// part give a different key.
		/// </summary>
		public void VisitDQDateDiffFunction(DQDateDiffFunction expression)
		{
			Hash.Append("DATEDIFF(");
			Hash.Append(expression.DatePart);
			Hash.Append(",");
			expression.Left.Accept(this);
			Hash.Append(",");
			expression.Right.Accept(this);
			Hash.Append(")");
		}

		/// <summary>
		/// Both the alias name and the DMO class go into the key, and either is skipped when null.
		/// </summary>
		public void VisitAlias(JoinAlias alias)
		{
			if (alias.Alias != null) Hash.Append(alias.Alias);
			if (alias.DmoSource != null) Hash.Append(alias.DmoSource.DmoClass);
		}

		/// <summary>
		/// LOGICCASE marks a CASE with no operand and CASE marks one that has an operand, so the
		/// two forms never share a key; the branch expressions follow in their list order.
		/// </summary>
		public void VisitCase(DQCaseExpression expression)
		{
			if (expression.CaseExpr == null)
				Hash.Append("LOGICCASE");
			else {
				Hash.Append("CASE");
				expression.CaseExpr.Accept(this);
			}
			expression.Expressions.EForEach(x => x.Accept(this));
		}

		public void VisitDateToChar(DQDateToCharFunction expression)
		{
			Hash.Append("DATETOCHAR(");
			Hash.Append(expression.Format.ToString());
			Hash.Append(",");
			expression.Expr.Accept(this);
			Hash.Append(")");
		}

		public void VisitGroupCondition(DQGroupCondition expression)
		{
			// OR is marked only when there are two or more conditions; with zero or one condition,
			// an OR group and an AND group hash the same. The brackets keep the grouping.
			if (expression.Operator == SqlConditionGroupOperator.Or && expression.Conditions.Count > 1)
				Hash.Append("OR");
			Hash.Append("(");
			expression.Conditions.EForEach(x => x.Accept(this));
			Hash.Append(")");
		}

		public void VisitIfNull(DQIfNullFunction expression)
		{
			Hash.Append("IFNULL(");
			expression.Left.Accept(this);
			Hash.Append(",");
			expression.Right.Accept(this);
			Hash.Append(")");
		}

		/// <summary>
		/// The values are appended one after another; the quotes that VisitValueRef writes keep the
		/// values of the list apart.
		/// </summary>
		public void VisitInList(DQInListCondition expression)
		{
			VisitNotable(expression);
			Hash.Append("INLIST");
			expression.Expression.Accept(this);
			expression.List.EForEach(x => x.Accept(this));
		}

		public void VisitInSubQuery(DQInSubQueryCondtion expression)
		{
			VisitNotable(expression);
			Hash.Append("INSUBQUERY");
			expression.Expression.Accept(this);
			Hash.Append("(");
			expression.SubQuery.Accept(this);
			Hash.Append(")");
		}

		/// <summary>
		/// A sub-query adds no marker of its own; its SELECT text goes straight into the key.
		/// </summary>
		public void VisitSubQuery(SubQueryExpression expression)
		{
			expression.Query.Accept(this);
		}

		/// <summary>
		/// RANGE carries the paging, so the same query at another page gets another key; offset 20
		/// and length 10 give RANGE(20,10). WHERE and HAVING are skipped when empty, ORDER BY and
		/// GROUP BY skip themselves, and a union appends its next SELECT recursively.
		/// </summary>
		public void VisitDQueryDom(DQueryDom dqueryDom)
		{
			Hash.Append("SELECT");
			if (dqueryDom.Distinct)
				Hash.Append("DISTINCT");
			Hash.Append("RANGE(" + dqueryDom.Range.Offset + "," + dqueryDom.Range.Length + ")");
			dqueryDom.Columns.EForEach(x => x.Accept(this));
			dqueryDom.From.Accept(this);
			ConditionedDomAppendQueryHash(dqueryDom.Where, "WHERE");
			dqueryDom.OrderBy.Accept(this);
			dqueryDom.GroupBy.Accept(this);
			ConditionedDomAppendQueryHash(dqueryDom.Having, "HAVING");
			dqueryDom.UnionNext.Accept(this);
		}

		/// <summary>
		/// FROM comes before the source's alias, so the source cannot be mistaken for a selected
		/// column.
		/// </summary>
		public void VisitFrom(DQFromDom dom)
		{
			Hash.Append("FROM");
			dom.DmoSource.Accept(this);
		}

		public void VisitDmoSource(DQDmoSource dmoSource)
		{
			dmoSource.Alias.Accept(this);
		}

		public void VisitOrderBy(DQOrderBy orderBy)
		{
			// An empty ORDER BY writes nothing, so it hashes the same as no ORDER BY at all.
			if (orderBy.Expressions.Count == 0) return;
			Hash.Append("ORDER BY");
			orderBy.Expressions.EForEach(x => x.Accept(this));
		}

		/// <summary>
		/// Only descending order is marked; ascending writes nothing before the expression.
		/// </summary>
		public void VisitOrderByExpression(IDQOrderByExpression expression)
		{
			if (expression.Desc) Hash.Append("DESC");

			expression.Expression.Accept(this);
		}

		public void VisitGroupBy(DQGroupBy groupBy)
		{
			if (groupBy.Expressions.Count == 0) return;

			Hash.Append("GROUP BY");
			groupBy.Expressions.EForEach(x => x.Accept(this));
		}

		/// <summary>
		/// The end of the union chain writes nothing. The union type's name is written, so
		/// different kinds of union give different keys.
		/// </summary>
		public void VisitUnionItem(DQUnionItem unionItem)
		{
			if (unionItem.Select == null) return;
			Hash.Append("UNION");
			Hash.Append(unionItem.Type.ToString());
			unionItem.Select.Accept(this);
		}

		public void VisitIsNull(DQIsNullCondition expression)
		{
			VisitNotable(expression);
			Hash.Append("ISNULL");
			expression.Expression.Accept(this);
		}

		public void VisitLike(DQLikeCondition like)
		{
			VisitNotable(like);
			Hash.Append("LIKE");
			like.Expression.Accept(this);
			like.PatternExpr.Accept(this);
		}

		/// <summary>
		/// NOT comes first, then the tested expression, then BETWEEN with its two bounds separated
		/// by AND.
		/// </summary>
		public void VisitBetweenAnd(DQBetweenCondition expression)
		{
			VisitNotable(expression);
			expression.Expression.Accept(this);
			Hash.Append("BETWEEN");
			expression.High.Accept(this);
			Hash.Append("AND");
			expression.Low.Accept(this);
		}

		public void VisitCTEItem(DQCTEItem cteitem)
		{
		}

		public void VisitCTEDef(DQCTEDef cteDef)
		{
		}

		/// <summary>
		/// The statements are appended back to back with no separator.
		/// </summary>
		public void VisitCompoundStatement(DQCompoundStatement statements)
		{
			foreach (var statement in statements.Statements) {
				statement.Accept(this);
			}
		}

		/// <summary>
		/// A constant is keyed exactly like a value reference, through its value for the database.
		/// </summary>
		public void VisitConstValue(DQConstValueExpression value)
		{
			VisitValueRef(value);
		}

		/// <summary>
		/// The raw SQL text of a snippet statement becomes part of the key, while a snippet
		/// expression makes the query uncacheable.
		/// </summary>
		public void VisitSnippetStatement(DQSnippetStatement snippetStatement)
		{
			Hash.Append(snippetStatement.Sql);
		}

		public void VisitWeekdayName(WeekdayNameFuncExpression expression)
		{
			Hash.Append("DATENAME(weekday,");
			expression.Inner.Accept(this);
			Hash.Append(")");
		}

		public void VisitValueRef(DQValueRefExpression valueRef)
		{
			// The value sent to the database is written quoted (bytes as hex), so that the values of
			// a list stay apart; dates keep their ticks; a null value is written as NULL.
			object value = valueRef.ConvertToDBValue();
			byte[] bytes = value as byte[];
			// For example, the string O'Hara is written as 'O''Hara', and the bytes 0x0A, 0xFF are
			// written as '0A-FF'.
			Hash.Append(value == null || value == DBNull.Value ? "NULL"
				: "'" + (bytes != null ? BitConverter.ToString(bytes) : value is DateTime ? ((DateTime)value).ToString("o") : value.ToString()).Replace("'", "''") + "'");
		}

		/// <summary>
		/// The negation shows only through the NOT that VisitNotable writes, followed by the inner
		/// condition.
		/// </summary>
		public void VisitNot(DQNotCondition expression)
		{
			VisitNotable(expression);
			expression.Expression.Accept(this);
		}

		public void VisitNullIfZero(DQNullIfZeroFunction expression)
		{
			Hash.Append("NULLIFZERO(");
			expression.Inner.Accept(this);
			Hash.Append(")");
		}

		public void VisitSubStr(DQSubStrFunction expression)
		{
			Hash.Append("SUBSTR(");
			expression.Inner.Accept(this);
			Hash.Append(",");
			expression.Start.Accept(this);
			Hash.Append(",");
			expression.Len.Accept(this);
			Hash.Append(")");
		}

		/// <summary>
		/// Whatever the string form of Func is goes straight before the bracket; for example, SUM
		/// over x is written as SUM( then x then ).
		/// </summary>
		public void VisitAggregateFunction(OneArgFunctionExpression expression)
		{
			Hash.Append(expression.Func + "(");
			expression.Inner.Accept(this);
			Hash.Append(")");
		}

		/// <summary>
		/// The join type's name sits between the two sources, and ON with the condition follows, so
		/// inner and outer joins of the same pair differ.
		/// </summary>
		public void VisitJoinDmoSource(DQJoinDmoSource dmoSource)
		{
			dmoSource.First.Accept(this);
			Hash.Append(dmoSource.Type.ToString());
			dmoSource.Second.Accept(this);
			Hash.Append("ON");
			dmoSource.Condition.Accept(this);
		}

		/// <summary>
		/// Only the column's expression goes into the key.
		/// </summary>
		public void VisitSelectColumn(IDQSelectColumn column)
		{
			column.Expression.Accept(this);
		}

		/// <summary>
		/// The alias comes before the field name, so the same field read through two different
		/// aliases gives two different keys.
		/// </summary>
		public void VisitFieldRef(DQFieldRefExpression expression)
		{
			expression.Alias.Accept(this);
			Hash.Append(expression.Field);
		}

		public void VisitSnippet(DQSnippetExpression expression)
		{
			// Thrown rather than appended; Extensions.TryGetQueryHash catches it and returns
			// false.
			throw new NotCacheableException();
		}

		public void VisitWeekday(WeekdayFuncExpression expression)
		{
			Hash.Append("DATEPART(weekday,");
			expression.Inner.Accept(this);
			Hash.Append(")");
		}

		/// <summary>
		/// 为WHERE,HAVING两个子句构建Hash
		/// 只要有一个条件就被认为需要附加，因为他会影响DQ整体分析
		/// </summary>
		/// <param name="dom"></param>
		/// <param name="prefix"></param>
		private void ConditionedDomAppendQueryHash(DQGroupCondition dom, string prefix)
		{
			// The prefix is written only when there is at least one condition, so an empty WHERE
			// hashes the same as no WHERE.
			if (dom.Conditions.Count > 0) {
				Hash.Append(prefix);
				dom.Accept(this);
			}
		}

		private void VisitNotable(DQNotableCondition expression)
		{
			// NOT is written before the condition's own keyword; for example, NOT ISNULL followed
			// by the tested expression.
			if (expression.Not) Hash.Append("NOT");
		}

		public void VisitExists(DQExistsCondition exists)
		{
			// The sub-query is bracketed so its clauses stay apart from whatever follows it in the
			// key.
			Hash.Append("(");
			exists.SubQuery.Accept(this);
			Hash.Append(")");
		}
	}
}
