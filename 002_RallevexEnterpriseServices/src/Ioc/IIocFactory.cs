using System;

namespace Rallevex.EnterpriseServices.Ioc {
    /// <summary>
    /// 不同于 System.Component.IIocFactory ，IIocContainer 的返回值为强类型的
    /// </summary>
    public interface IIocFactory {
        /// <summary>
        /// Returns an untyped object, so callers cast the result.
        /// </summary>
        Object Create();
    }
}
