/*
 * Defines SQL nodes that build into a BuildContext and report BuildStates; WithPriority adds an
 * integer Priority.
 */
namespace Rallevex.EnterpriseServices.SqlDoms
{
  public interface ISqlDom
  {
    BuildStates Build(BuildContext context);
  }

  internal interface WithPriority : ISqlDom
  {
    int Priority { get; }
  }
}
