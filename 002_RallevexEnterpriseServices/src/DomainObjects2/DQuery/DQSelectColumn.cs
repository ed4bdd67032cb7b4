namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    /// <summary>
    /// Factory for SELECT columns. A column without a prompt gets no SQL column alias.
    /// </summary>
    public static class DQSelectColumn
    {
        /// <summary>
        /// A field of the root source, named after the field.
        /// </summary>
        public static IDQSelectColumn Field(string name)
        {
            return new DQSelectColumnImpl(DQExpression.Field(name), name, null);
        }

        /// <summary>
        /// nameWithAlias: the column is named "alias.name" instead of "name".
        /// </summary>
        public static IDQSelectColumn Field(string name, JoinAlias alias, string prompt, bool nameWithAlias)
        {
            string columnName = nameWithAlias && alias.Alias != null ? alias.Alias + "." + name : name;
            return new DQSelectColumnImpl(DQExpression.Field(alias, name), columnName, prompt);
        }

        /// <summary>
        /// The expression under the given name; the name is also its SQL column alias.
        /// </summary>
        public static IDQSelectColumn Create(IDQExpression expr, string name)
        {
            return new DQSelectColumnImpl(expr, name, name);
        }

        public static IDQSelectColumn Count(string prompt)
        {
            return new DQSelectColumnImpl(DQExpression.Count(), "Count", prompt);
        }

        public static IDQSelectColumn Sum(JoinAlias alias, string field, string prompt)
        {
            return new DQSelectColumnImpl(DQExpression.Sum(DQExpression.Field(alias, field)), field, prompt);
        }

        public static IDQSelectColumn Min(JoinAlias alias, string field, string prompt)
        {
            return new DQSelectColumnImpl(DQExpression.Min(DQExpression.Field(alias, field)), field, prompt);
        }

        public static IDQSelectColumn Max(JoinAlias alias, string field, string prompt)
        {
            return new DQSelectColumnImpl(DQExpression.Max(DQExpression.Field(alias, field)), field, prompt);
        }

        public static IDQSelectColumn Avg(JoinAlias alias, string field, string prompt)
        {
            return new DQSelectColumnImpl(DQExpression.Avg(DQExpression.Field(alias, field)), field, prompt);
        }

        /// <summary>
        /// MAX of a field of the root source.
        /// </summary>
        public static IDQSelectColumn Max(string field)
        {
            return Max(JoinAlias.Empty, field, null);
        }

        /// <summary>
        /// Running total of a field, summed on the client row by row.
        /// </summary>
        public static IDQSelectColumn SumUp(JoinAlias alias, string field, string prompt)
        {
            return new DQSelectColumnImpl(new SumUpFunctionExpression(DQExpression.Field(alias, field)), field, prompt);
        }

        /// <summary>
        /// SUM of another column, keeping its name and prompt.
        /// </summary>
        public static IDQSelectColumn Sum(IDQSelectColumn column)
        {
            return new DQSelectColumnImpl(DQExpression.Sum((IDQExpression)column.Expression.Clone()),
                                          column.Name, ((DQSelectColumnImpl)column).mPrompt);
        }
    }
}
