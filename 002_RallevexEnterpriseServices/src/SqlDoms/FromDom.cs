using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// SQL查询语句From子句
    /// 
    /// Eg: SELECT * FROM table1, table2, dbo.table3 as T1 WITH(TABLOCK HOLDLOCK), ...
    /// </summary>
    [Serializable]
    public class FromDom: SqlDomCollection<ISqlDom>
    {
        /// <summary>
        /// Items are joined by a comma and space after the FROM keyword.
        /// </summary>
        public FromDom() : base(", "){}

        /// <summary>
        /// 构建Sql语句
        /// </summary>
        public override BuildStates Build(BuildContext context)
        {
            context.Append("FROM ");
            // FROM is written even when the collection is empty, and the result is always None.
            base.Build(context);
            return BuildStates.None;
        }
    }
}
