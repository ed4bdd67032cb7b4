namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    /// <summary>
    /// Factory for ORDER BY terms.
    /// </summary>
    public static class DQOrderByExpression
    {
        public static IDQOrderByExpression Create(IDQExpression expr, bool desc)
        {
            return new DQOrderByExpressionImpl(expr, desc);
        }

        /// <summary>
        /// The field of the root source.
        /// </summary>
        public static IDQOrderByExpression Create(string field, bool desc)
        {
            return Create(DQExpression.Field(field), desc);
        }
    }
}
