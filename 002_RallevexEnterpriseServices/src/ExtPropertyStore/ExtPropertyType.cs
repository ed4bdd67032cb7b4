using System;

namespace Rallevex.EnterpriseServices.ExtPropertyStore {
    /// <summary>
    /// 扩展属性的类型
    /// </summary>
    public enum ExtPropertyType {
        /// <summary>
        /// 字符型
        /// </summary>
        String = 0,

        /// <summary>
        /// 时间类型
        /// </summary>
        DateTime = 1,

        /// <summary>
        /// 整数类型
        /// </summary>
        Int32 = 2,

        /// <summary>
        /// 货币类型
        /// </summary>
        Decimal = 3,

        /// <summary>
        /// Checkbox
        /// </summary>
        Boolean = 4,

        /// <summary>
        /// 扩展属性的下拉框
        /// </summary>
        DropList = 5,
    }
}
