namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// Factory of SqlDom expressions.
    /// </summary>
    public static class SqlExpression
    {
        /// <summary>
        /// SQL text written as it is.
        /// </summary>
        public static ISqlDom Snippet(string snippet)
        {
            return new SnippetSqlDom(snippet);
        }

        /// <summary>
        /// A literal written into the SQL text.
        /// </summary>
        public static ISqlDom ConstValue(object value)
        {
            return new ConstValueDom(value);
        }

        /// <summary>
        /// A value passed as a parameter; null is written as NULL.
        /// </summary>
        public static ISqlDom Value(object value)
        {
            return new ConstExpression(value);
        }

        /// <summary>
        /// COUNT(*)
        /// </summary>
        public static ISqlDom Count()
        {
            return new CountFunction(Snippet("*"), false);
        }

        public static ISqlDom Count(ISqlDom expr, bool distinct)
        {
            return new CountFunction(expr, distinct);
        }

        public static ISqlDom DateDiff(ISqlDom start, ISqlDom end, string datePart)
        {
            return new DateDiffFunction(start, end, datePart);
        }

        public static ISqlDom DateToChar(DateFormat format, ISqlDom expr)
        {
            return new DateToCharFunction(format, expr);
        }

        public static ISqlDom IfNull(ISqlDom expr, ISqlDom replacement)
        {
            return Function("ISNULL", expr, replacement);
        }

        public static ISqlDom Len(ISqlDom expr)
        {
            return Function("LEN", expr);
        }

        public static ISqlDom NullIfZero(ISqlDom expr)
        {
            return Function("NULLIF", expr, ConstValue(0));
        }

        /// <summary>
        /// CASE WHEN c1 THEN v1 ... [ELSE v] END; the expressions alternate condition and value.
        /// </summary>
        public static ISqlDom LogicCase(ISqlDom[] expressions)
        {
            return new CaseExpression(expressions);
        }

        /// <summary>
        /// CASE expr WHEN x1 THEN v1 ... [ELSE v] END
        /// </summary>
        public static ISqlDom SimpleCase(ISqlDom caseExpr, ISqlDom[] expressions)
        {
            return new CaseExpression(caseExpr, expressions);
        }

        public static ISqlDom SubStr(ISqlDom expr, ISqlDom start, ISqlDom len)
        {
            return new SubStrFunction(expr, start, len);
        }

        private static ISqlDom Function(string name, params ISqlDom[] arguments)
        {
            FunctionDom function = new FunctionDom { Name = name };
            function.Arguments.AddRange(arguments);
            return function;
        }
    }
}
