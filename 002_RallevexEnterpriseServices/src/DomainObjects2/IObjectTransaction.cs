namespace Rallevex.EnterpriseServices.DomainObjects2 {
    /// <summary>
    /// Collects objects and then commits or rolls them back together.
    /// </summary>
    public interface IObjectTransaction {
        /// <summary>
        /// 将对象添加到事务中
        /// </summary>
        void Add(object dmoObject);

        /// <summary>
        /// 提交事务
        /// </summary>
        void Commit();

        /// <summary>
        /// 回滚事务
        /// </summary>
        void Rollback();
    }
}
