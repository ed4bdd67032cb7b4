using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.SqlCreators
{
    /// <summary>
    /// A field stored in one column of the alias's own table; it needs no join.
    /// </summary>
    internal sealed class MappedSqlFieldCreator : IDmoFieldSqlCreator
    {
        private readonly string mDBField;

        public MappedSqlFieldCreator(string dbField)
        {
            PCheck.IsNotNullA(dbField, "dbField");
            mDBField = dbField;
        }

        public string DBField
        {
            get { return mDBField; }
        }

        public void BuildJoin(JoinManager joinMan, JoinAlias selfAlias)
        {
        }

        /// <summary>
        /// The column is qualified with the table alias the join manager gave alias, if any.
        /// </summary>
        public ColumnRef BuildExpression(JoinManager joinMan, JoinAlias alias, JoinAlias aliasPointTo)
        {
            return new ColumnRef(DBField, joinMan.GetTableAlias(alias, aliasPointTo));
        }
    }
}
