/*
 * Static factory for the query-expression tree. Each method wraps its arguments in one concrete
 * IDQExpression node: field references, values, literals, arithmetic and comparison operators,
 * aggregates, CASE, date and string functions, or subqueries. Nothing is validated or resolved
 * here; callers compose the returned nodes, which are later prepared with ResolveJoin and rendered
 * with Build.
 */
using System;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    public static class DQExpression
    {
        /// <summary>
        /// A single shared literal that emits the NULL keyword with a null ExpressionType, unlike
        /// Null&lt;T&gt;, which records a type. DQLiteralExpression.Clone returns the same
        /// instance, so every use shares this node.
        /// </summary>
        public static readonly IDQExpression NULL = new DQLiteralExpression("NULL", null);

        /// <summary>
        /// Uses JoinAlias.Empty, so during ResolveJoin the field is looked up on the DmoInfo that
        /// the empty alias yields from the JoinManager.
        /// </summary>
        public static IDQExpression Field(string field)
        {
            return Field(JoinAlias.Empty, field);
        }

        public static IDQExpression Field(JoinAlias alias, string field)
        {
            return new DQFieldRefExpression(alias, field);
        }

        /// <summary>
        /// The value carries no declared type and no custom converter.
        /// </summary>
        public static IDQExpression Value(object value)
        {
            return new DQValueRefExpression(value, null, null);
        }

        /// <summary>
        /// typeof(T) is stored as the declared type, e.g. Value&lt;decimal&gt;(5) records decimal
        /// while Value(5) records none.
        /// </summary>
        public static IDQExpression Value<T>(object value)
        {
            // 不能简化为Value(Convert.ToDecimal)，不然在linq中表现为Convert.ToDecimal类型之

            return new DQValueRefExpression(value, typeof(T), null);
        }

        /// <summary>
        /// Stores toDB with the value and leaves the declared type null.
        /// </summary>
        public static IDQExpression Value(object value, Func<object, object> toDB)
        {
            return new DQValueRefExpression(value, null, toDB);
        }

        /// <summary>
        /// Produces a DQConstValueExpression rather than a DQValueRefExpression; toDB defaults to
        /// null.
        /// </summary>
        public static IDQExpression ConstValue(object value, Func<object, object> toDB = null)
        {
            return new DQConstValueExpression(value, toDB);
        }

        /// <summary>
        /// Every operator helper below has this shape: a BinaryOperationExpression holding left,
        /// the SqlBinaryOperatorType named by the method, and right, in that order. Operand order
        /// matters for Subtract, Divide and the ordered comparisons, e.g. Subtract(a, b) keeps a as
        /// the left operand.
        /// </summary>
        public static IDQExpression Add(IDQExpression left, IDQExpression right)
        {
            return new BinaryOperationExpression(left, SqlBinaryOperatorType.Add, right);
        }

        public static IDQExpression Subtract(IDQExpression left, IDQExpression right)
        {
            return new BinaryOperationExpression(left, SqlBinaryOperatorType.Subtract, right);
        }

        public static IDQExpression Multiply(IDQExpression left, IDQExpression right)
        {
            return new BinaryOperationExpression(left, SqlBinaryOperatorType.Multiply, right);
        }

        public static IDQExpression Divide(IDQExpression left, IDQExpression right)
        {
            return new BinaryOperationExpression(left, SqlBinaryOperatorType.Divide, right);
        }

        public static IDQExpression StringConcat(IDQExpression left, IDQExpression right)
        {
            return new BinaryOperationExpression(left, SqlBinaryOperatorType.StringConcat, right);
        }

        public static IDQExpression BitAnd(IDQExpression left, IDQExpression right)
        {
            return new BinaryOperationExpression(left, SqlBinaryOperatorType.BitAnd, right);
        }

        public static IDQExpression BitOr(IDQExpression left, IDQExpression right)
        {
            return new BinaryOperationExpression(left, SqlBinaryOperatorType.BitOr, right);
        }

        public static IDQExpression BitXor(IDQExpression left, IDQExpression right)
        {
            return new BinaryOperationExpression(left, SqlBinaryOperatorType.BitXor, right);
        }

        /// <summary>
        /// Comparisons return the same node type as arithmetic, so they can be nested wherever an
        /// IDQExpression is accepted.
        /// </summary>
        public static IDQExpression EQ(IDQExpression left, IDQExpression right)
        {
            return new BinaryOperationExpression(left, SqlBinaryOperatorType.Equal, right);
        }

        public static IDQExpression InEQ(IDQExpression left, IDQExpression right)
        {
            return new BinaryOperationExpression(left, SqlBinaryOperatorType.InEqual, right);
        }

        public static IDQExpression GreaterThan(IDQExpression left, IDQExpression right)
        {
            return new BinaryOperationExpression(left, SqlBinaryOperatorType.GreaterThan, right);
        }

        public static IDQExpression GreaterThanOrEqual(IDQExpression left, IDQExpression right)
        {
            return new BinaryOperationExpression(left, SqlBinaryOperatorType.GreaterThanOrEqual, right);
        }

        public static IDQExpression LessThan(IDQExpression left, IDQExpression right)
        {
            return new BinaryOperationExpression(left, SqlBinaryOperatorType.LessThan, right);
        }

        public static IDQExpression LessThanOrEqual(IDQExpression left, IDQExpression right)
        {
            return new BinaryOperationExpression(left, SqlBinaryOperatorType.LessThanOrEqual, right);
        }

        /// <summary>
        /// The expressions are handed to DQCaseExpression as one array; how conditions and results
        /// pair up is decided there.
        /// </summary>
        public static IDQExpression LogicCase(params IDQExpression[] expressions)
        {
            return new DQCaseExpression(expressions);
        }

        /// <summary>
        /// Differs from LogicCase only in passing caseExpr as a separate first argument.
        /// </summary>
        public static IDQExpression SimpleCase(IDQExpression caseExpr, params IDQExpression[] expressions)
        {
            return new DQCaseExpression(caseExpr, expressions);
        }

        /// <summary>
        /// No inner expression is given, so the node builds a bare SqlExpression.Count().
        /// </summary>
        public static IDQExpression Count()
        {
            return new CountExpression();
        }

        /// <summary>
        /// distinct defaults to false, giving a plain COUNT over expr.
        /// </summary>
        public static IDQExpression Count(IDQExpression expr, bool distinct = false)
        {
            return new CountExpression(expr, distinct);
        }

        /// <summary>
        /// Sum, Min, Max and Avg differ only in the function-name string handed to
        /// OneArgFunctionExpression.
        /// </summary>
        public static IDQExpression Sum(IDQExpression expr)
        {
            return new OneArgFunctionExpression("SUM", expr);
        }

        public static IDQExpression Min(IDQExpression expr)
        {
            return new OneArgFunctionExpression("MIN", expr);
        }

        public static IDQExpression Max(IDQExpression expr)
        {
            return new OneArgFunctionExpression("MAX", expr);
        }

        public static IDQExpression Avg(IDQExpression expr)
        {
            return new OneArgFunctionExpression("AVG", expr);
        }

        /// <summary>
        /// 求得两日期之间经历的天数
        /// </summary>
        public static IDQExpression DateDiff(IDQExpression start, DateTime end, string datePart = "day")
        {
            // The DateTime is wrapped with the untyped Value(...) and forwarded to the expression
            // overload; datePart replaces the default "day".
            return DateDiff(start, Value(end), datePart);
        }

        /// <summary>
        /// 求得两日期之间经历的天数
        /// </summary>
        public static IDQExpression DateDiff(IDQExpression start, IDQExpression end, string datePart = "day")
        {
            return new DQDateDiffFunction(start, end, datePart);
        }

        public static IDQExpression Snippet(string snippet)
        {
            return new DQSnippetExpression(snippet, null);
        }

        public static IDQExpression Snippet<T>(string snippet)
        {
            return new DQSnippetExpression(snippet, typeof(T));
        }

        /// <summary>
        /// cacheable true yields a DQLiteralExpression and false a DQSnippetExpression. Both build
        /// the same SqlExpression.Snippet with a null ExpressionType, but visitors receive them
        /// through VisitLiteral and VisitSnippet respectively.
        /// </summary>
        public static IDQExpression Snippet(string snippet, bool cacheable)
        {
            if (cacheable)
            {
                return new DQLiteralExpression(snippet, null);
            }
            else
            {
                return Snippet(snippet);
            }
        }

        public static IDQExpression NullIfZero(IDQExpression expr)
        {
            return new DQNullIfZeroFunction(expr);
        }

        public static IDQExpression IfNull(IDQExpression x, IDQExpression y)
        {
            return new DQIfNullFunction(x, y);
        }

        public static IDQExpression DateToChar(DateFormat format, string field)
        {
            // The field name is wrapped with Field(field), i.e. under JoinAlias.Empty.
            return DateToChar(format, Field(field));
        }

        public static IDQExpression DateToChar(DateFormat format, IDQExpression inner)
        {
            return new DQDateToCharFunction(format, inner);
        }

        public static IDQExpression Null<T>()
        {
            // Emits the same NULL keyword as the shared NULL node, but as a fresh node whose
            // ExpressionType is typeof(T).
            return new DQLiteralExpression("NULL", typeof(T));
        }

        public static IDQExpression SubQuery(DQueryDom dquery)
        {
            // The query is stored as passed, and SubQueryExpression rejects a null query.
            return new SubQueryExpression(dquery);
        }

        public static IDQExpression SubStr(IDQExpression expr, IDQExpression start, IDQExpression len)
        {
            // Arguments go to DQSubStrFunction in the order string, start, length.
            return new DQSubStrFunction(expr, start, len);
        }

        public static IDQExpression Len(IDQExpression expr)
        {
            return new DQLenFunction(expr);
        }

        /// <summary>
        /// 取指定日期的周几数字
        /// </summary>
        public static IDQExpression Weekday(IDQExpression expr)
        {
            return new WeekdayFuncExpression(expr);
        }

        /// <summary>
        /// 取指定日期的周几名称
        /// </summary>
        public static IDQExpression WeekdayName(IDQExpression expr)
        {
            return new WeekdayNameFuncExpression(expr);
        }
    }
}
