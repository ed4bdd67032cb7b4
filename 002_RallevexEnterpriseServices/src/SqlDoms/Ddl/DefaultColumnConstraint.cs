/*
 * Writes 'DEFAULT ' followed by the wrapped expression, which ColumnDefDom supplies as a constant
 * value.
 */
using System.Linq;

namespace Rallevex.EnterpriseServices.SqlDoms.Ddl
{
  internal sealed class DefaultColumnConstraint : ISqlDom
  {
    private readonly ISqlDom mDefaulteExpr;

    public DefaultColumnConstraint(ISqlDom defaultExpr)
    {
      this.mDefaulteExpr = defaultExpr;
    }

    #region ISqlDom 成员

    public BuildStates Build(BuildContext context)
    {
      context.Append("DEFAULT ");
      mDefaulteExpr.Build(context);
      return BuildStates.None;
    }

    #endregion
  }
}
