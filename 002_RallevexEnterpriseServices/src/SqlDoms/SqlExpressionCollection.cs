using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// A list of expressions joined by a separator, e.g. the items of GROUP BY or IN (...).
    /// </summary>
    [Serializable]
    public class SqlExpressionCollection : SqlDomCollection<ISqlDom>
    {
        public SqlExpressionCollection(string seperator) : base(seperator)
        {
        }
    }
}
