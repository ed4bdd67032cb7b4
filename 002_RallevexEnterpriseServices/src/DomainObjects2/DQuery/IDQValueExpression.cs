/*
 * Declares a query expression bound to one field, exposing its type converter and data-form field,
 * and cloneable.
 */
using System;
using Rallevex.EnterpriseServices.DataForm;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
  /// <summary>
  /// 表示查询表达式中的一个字段值
  /// </summary>
  public interface IDQValueExpression : IDQExpression, ICloneable
  {
    IDmoTypeConverter TypeConverter { get; }
    /// <summary>
    /// 返回字段的数据窗?
    /// </summary>
    IDFFieldCore DFField { get; }
  }
}
