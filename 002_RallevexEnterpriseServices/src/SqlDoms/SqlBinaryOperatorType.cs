namespace Rallevex.EnterpriseServices.SqlDoms
{
  /// <summary>
  /// 枚举或数据库<see cref="SqlBinaryOperator"/>操作符的类型。
  /// </summary>
  public enum SqlBinaryOperatorType
  {
    /// <summary>
    /// <see cref="SqlConditionCollection"/>使用add操作符。
    /// </summary>
    Add,
    /// <summary>
    /// <see cref="SqlConditionCollection"/>使用divide操作符。
    /// </summary>
    Divide,
    /// <summary>
    /// <see cref="SqlConditionCollection"/>使用multiply操作符。
    /// </summary>
    Multiply,
    /// <summary>
    /// <see cref="SqlConditionCollection"/>使用subtract操作符。
    /// </summary>
    Subtract,
    /// <summary>
    /// <see cref="SqlConditionCollection"/>使用字符串合并。
    /// </summary>
    StringConcat,
    /// <summary>
    /// <see cref="SqlConditionCollection"/>使用equal操作符。
    /// </summary>
    Equal,
    /// <summary>
    /// <see cref="SqlConditionCollection"/>使用not equal操作符。
    /// </summary>
    InEqual,
    /// <summary>
    /// <see cref="SqlConditionCollection"/>使用greater than操作符。
    /// </summary>
    GreaterThan,
    /// <summary>
    /// <see cref="SqlConditionCollection"/>使用greater than or equal操作符。
    /// </summary>
    GreaterThanOrEqual,
    /// <summary>
    /// <see cref="SqlConditionCollection"/>使用less than操作符。
    /// </summary>
    LessThan,
    /// <summary>
    /// <see cref="SqlConditionCollection"/>使用less than or equal操作符。
    /// </summary>
    LessThanOrEqual,
    /// <summary>
    /// <see cref="SqlConditionCollection"/>使用bitwise and操作符。
    /// </summary>
    BitAnd,
    /// <summary>
    /// <see cref="SqlConditionCollection"/>使用bitwise or操作符。
    /// </summary>
    BitOr,
    /// <summary>
    /// <see cref="SqlConditionCollection"/>使用bitwise xor操作符。
    /// </summary>
    BitXor,
  }
}
