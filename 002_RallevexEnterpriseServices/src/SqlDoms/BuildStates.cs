using System;
using System.IO;

namespace Rallevex.EnterpriseServices.SqlDoms
{
  /// <summary>
  /// Values combine bitwise, so each new state needs its own power of two.
  /// </summary>
  [Flags]
  public enum BuildStates
  {
    /// <summary>
    /// Zero means the dom wrote output and is not a group.
    /// </summary>
    None = 0,
    /// <summary>
    /// Dom不会输出任何内容到<see cref="BuildContext.TextWriter"/>。
    /// </summary>
    NoContent = 1,
    /// <summary>
    /// Dom描述了一个组。
    /// </summary>
    Group = 2,
  }
}
