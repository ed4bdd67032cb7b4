/*
 * Factory for DQL expression nodes used by the parser. Each method only constructs one node and
 * passes its operands through, so the parser can hand a method group such as Expr.EQ straight to
 * ParseBinExpr as a builder.
 */
using System;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	internal static class Expr
	{
		public static IExpression ValueRef(Object val)
		{
			return new ValueRef(val);
		}

		public static IExpression FieldRef(String field)
		{
			// A field without a table qualifier gets a null alias, which FieldRef.Build turns into
			// an unqualified field.
			return FieldRef(field, null);
		}

		public static IExpression FieldRef(String field, String alias)
		{
			return new FieldRef(field, alias);
		}

		public static IExpression EQ(IExpression left, IExpression right)
		{
			return new EqualExpr(left, right);
		}

		public static IExpression InEQ(IExpression left, IExpression right)
		{
			return new InEqualExpr(left, right);
		}

		public static IExpression Plus(IExpression left, IExpression right)
		{
			return new PlusExpr(left, right);
		}

		public static IExpression Sub(IExpression left, IExpression right)
		{
			return new SubExpr(left, right);
		}

		public static IExpression Mul(IExpression left, IExpression right)
		{
			return new MulExpr(left, right);
		}

		public static IExpression Div(IExpression left, IExpression right)
		{
			return new DivExpr(left, right);
		}

		public static IExpression Group(IExpression expr)
		{
			return new GroupExpr(expr);
		}

		public static IExpression Greater(IExpression left, IExpression right)
		{
			return new GreaterExpr(left, right);
		}

		public static IExpression GreaterOrEqual(IExpression left, IExpression right)
		{
			return new GreaterOrEqualExpr(left, right);
		}

		public static IExpression Less(IExpression left, IExpression right)
		{
			return new LessExpr(left, right);
		}

		public static IExpression LessOrEqual(IExpression left, IExpression right)
		{
			return new LessOrEqualExpr(left, right);
		}

		public static IExpression And(IExpression left, IExpression right)
		{
			return new AndExpr(left, right);
		}

		public static IExpression Or(IExpression left, IExpression right)
		{
			return new OrExpr(left, right);
		}

		public static IExpression Not(IExpression expr)
		{
			return new NotExpr(expr);
		}

		public static IExpression IsNull(IExpression expr)
		{
			return new IsNullExpr(expr);
		}

		public static IExpression IsNotNull(IExpression expr)
		{
			return new IsNotNullExpr(expr);
		}

		public static IExpression Like(IExpression expr, IExpression pattern)
		{
			// LIKE and NOT LIKE share LikeExpr; the last argument is the negation flag, false here
			// and true in NotLike.
			return new LikeExpr(expr, pattern, false);
		}

		public static IExpression NotLike(IExpression expr, IExpression pattern)
		{
			return new LikeExpr(expr, pattern, true);
		}

		public static IExpression Contains(IExpression expr, IExpression pattern)
		{
			// CONTAINS follows the same pattern, with the flag set only by NotContains.
			return new ContainsExpr(expr, pattern, false);
		}

		public static IExpression NotContains(IExpression expr, IExpression pattern)
		{
			return new ContainsExpr(expr, pattern, true);
		}

		/// <summary>
		/// The list holds one expression per item between the parentheses of IN, as ParseList
		/// returns them.
		/// </summary>
		public static IExpression In(IExpression expr, IExpression[] list)
		{
			return new InExpr(expr, list);
		}

		public static IExpression NotIn(IExpression expr, IExpression[] list)
		{
			return new NotInExpr(expr, list);
		}

		public static IExpression ParamRef(String paramName)
		{
			return new ParamRef(paramName);
		}

		public static IExpression ZeroArgFunc(String name)
		{
			return new ZeroArgFunc(name);
		}

		public static IExpression OneArgFunc(String name, IExpression arg)
		{
			return new OneArgFunc(name, arg);
		}

		public static IExpression TwoArgFunc(String name, IExpression arg1, IExpression arg2)
		{
			return new TwoArgFunc(name, arg1, arg2);
		}

		/// <summary>
		/// Built for a NULL literal token in place of a ValueRef holding DBNull.
		/// </summary>
		public static IExpression Null()
		{
			return new NullRef();
		}

		public static IExpression ThreeArgFunc(String name, IExpression arg1, IExpression arg2, IExpression arg3)
		{
			return new ThreeArgFunc(name, arg1, arg2, arg3);
		}

		/// <summary>
		/// A searched CASE has no leading expression, so the case slot is null. exprs holds the
		/// WHEN/THEN pairs in order, with an optional ELSE value last.
		/// </summary>
		public static IExpression LogicCase(params IExpression[] exprs)
		{
			return new CaseExpr(null, exprs);
		}

		/// <summary>
		/// The simple form compares caseExpr with each WHEN value. ParseCase calls this for both
		/// forms, passing null when there is no leading expression.
		/// </summary>
		public static IExpression SimpleCase(IExpression caseExpr, params IExpression[] exprs)
		{
			return new CaseExpr(caseExpr, exprs);
		}

		public static IExpression SubQuery(SelectStatement query)
		{
			return new SubQueryExpr(query);
		}

		/// <summary>
		/// Distinct count gets its own node instead of a OneArgFunc, because count(distinct x) is
		/// parsed apart from ordinary function calls.
		/// </summary>
		public static IExpression DistinctCount(IExpression arg)
		{
			return new DistinctCountFunc(arg);
		}
	}

}
