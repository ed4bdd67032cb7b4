namespace Rallevex.EnterpriseServices.SqlDoms
{
  /// <summary>
  /// 符合Sql语句union的类型。
  /// </summary>
  public enum UnionType
  {
    /// <summary>
    /// 显示所有行，如果记录相同，重复出现。
    /// </summary>
    All,
    /// <summary>
    /// 只行显示唯一的行，重复行会被过滤。
    /// </summary>
    Default
  }
}
