namespace Rallevex.EnterpriseServices.SqlDoms
{
  /// <summary>
  /// 枚举<see cref="Time_DateFormatDom"/>的日期格式类型。
  /// </summary>
  public enum DateFormat
  {
    /// <summary>
    /// 年。
    /// </summary>
    Year,
    /// <summary>
    /// 月。
    /// </summary>
    Month,
    /// <summary>
    /// 日。
    /// </summary>
    Day,
    /// <summary>
    /// 季。
    /// </summary>
    Quarter,
    /// <summary>
    /// 年月。
    /// </summary>
    YearMonth,
  }
}
