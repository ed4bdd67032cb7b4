namespace Rallevex.EnterpriseServices.DFXaml2 {
    /// <summary>
    /// 拥有新数据类型扩展 ExtraValue
    /// </summary>
    public interface IDFXamlHasExtraValue {
        /// <summary>
        /// Holds an extra value for a new data-type extension, stored next to the element's normal
        /// content.
        /// </summary>
        object ExtraValue { get; set; }
    }
}
