/*
 * A single read-write DFXamlValue property, typed as plain object.
 */
namespace Rallevex.EnterpriseServices.DFXaml2 {
    /// <summary>
    /// 实现了数据类型的对象将返回数据类型对象
    /// </summary>
    public interface IDFXamlValueExport {
        object DFXamlValue { get; set; }
    }
}
