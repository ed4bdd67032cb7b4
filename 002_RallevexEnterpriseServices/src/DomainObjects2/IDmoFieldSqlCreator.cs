using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.DomainObjects2 {
    /// <summary>
    /// FieldMapAttributeBase.SqlCreator 的加强版
    /// FieldMapAttributeBase.SqlCreator.Build(JoinManager, JoinAlias) 中， alias ，aliasPointTo 已经解析
    /// ，而此 interface 可以自己来解析 alias 和 aliasPointTo
    /// </summary>
    public interface IDmoFieldSqlCreator {
        /// <summary>
        /// 创建 JoinSet by JoinAlias （JoinTable）
        /// </summary>
        void BuildJoin(JoinManager joinMan, JoinAlias selfAlias);
        /// <summary>
        /// alias is the source table and aliasPointTo is the joined target. Returns the column
        /// expression.
        /// </summary>
        ColumnRef BuildExpression(JoinManager joinMan, JoinAlias alias, JoinAlias aliasPointTo);
    }

}
