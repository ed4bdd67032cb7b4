namespace Rallevex.EnterpriseServices.SqlDoms
{
  /// <summary>
  /// 枚举或数据库<see cref="Table_ConditionCollection"/>操作符的类型。
  /// </summary>
  public enum SqlConditionCollectionOperator
  {
    /// <summary>
    /// <see cref="Table_ConditionCollection"/>使用and操作符。
    /// </summary>
    And,
    /// <summary>
    /// <see cref="Table_ConditionCollection"/>使用or操作符。
    /// </summary>
    Or,
  }

  /// <summary>
  /// 枚举或数据库<see cref="Table_ConditionGroup"/>操作符的类型。
  /// </summary>
  public enum SqlConditionGroupOperator
  {
    /// <summary>
    /// <see cref="Table_ConditionGroup"/>使用and操作符。
    /// </summary>
    And,
    /// <summary>
    /// <see cref="Table_ConditionGroup"/>使用or操作符。
    /// </summary>
    Or,
  }
}
