namespace Rallevex.EnterpriseServices.SqlDoms
{
  /// <summary>
  /// 枚举或数据库<see cref="Table_TableSource"/>表关联类型。
  /// </summary>
  public enum JoinType
  {
    /// <summary>
    /// 左衔接。
    /// </summary>
    Left,
    /// <summary>
    /// 右衔接。
    /// </summary>
    Right,
    /// <summary>
    /// 全衔接。
    /// </summary>
    Full,
    /// <summary>
    /// 内衔接。
    /// </summary>
    Inner,
  }
}
