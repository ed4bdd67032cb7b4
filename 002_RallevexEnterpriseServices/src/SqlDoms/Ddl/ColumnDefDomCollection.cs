/*
 * Column list whose separator, a comma plus a newline and two spaces, puts each column on its own
 * indented line.
 */
using System;

namespace Rallevex.EnterpriseServices.SqlDoms.Ddl
{
  internal sealed class ColumnDefDomCollection : SqlDomCollection<ColumnDefDom>
  {
    public static readonly string SEP = "," + Environment.NewLine + "  ";
    internal ColumnDefDomCollection()
      : base(SEP)
    {
    }
  }
}
