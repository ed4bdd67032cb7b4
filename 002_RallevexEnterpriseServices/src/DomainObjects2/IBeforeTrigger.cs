/*
 * Trigger callback that receives a TriggerContext through OnBefore.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2
{
  public interface IBeforeTrigger
  {
    void OnBefore(TriggerContext context);
  }
}
