namespace Rallevex.EnterpriseServices.SimpleScript {
    /// <summary>
    /// The numbers are explicit. Error (3) is the general N/A value.
    /// </summary>
    enum ErrorValue {
        /// <summary>
        /// 除零错误
        /// </summary>
        DivByZero = 0,

        /// <summary>
        /// 无效数值
        /// </summary>
        InvalidNum = 1,

        /// <summary>
        /// 无效的名称
        /// </summary>
        InvalidName = 2,

        /// <summary>
        /// 一般"#N/A"错误值
        /// </summary>
        Error = 3
    }
}
