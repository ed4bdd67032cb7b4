/*
 * Trigger callback that receives a TriggerContext through OnAfter.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2
{
  public interface IAfterTrigger
  {
    void OnAfter(TriggerContext context);
  }
}
