namespace Rallevex.EnterpriseServices.DomainObjects2 {
    /// <summary>
    /// for dmo task has an dmo object
    /// </summary>
    interface IDmoObjectTask : IDmoTask {
        /// <summary>
        /// 操作的 dmo 对象
        /// </summary>
        object DmoObject { get; }
    }
}
