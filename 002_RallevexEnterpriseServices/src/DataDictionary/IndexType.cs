namespace Rallevex.EnterpriseServices.DataDictionary {
    /// <summary>
    /// None means no index is created. Normal and Clustered both create one.
    /// </summary>
    public enum IndexType {
        /// <summary>
        /// no index---dont create
        /// </summary>
        None,
        /// <summary>
        /// Non-clustered index.
        /// </summary>
        Normal,
        Clustered
    }
}
