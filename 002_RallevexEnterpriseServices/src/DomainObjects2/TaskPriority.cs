/*
 * Task priority, either Normal or Lowest; Normal is zero, so it is the default.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2 {
    public enum TaskPriority {
        Normal,
        Lowest
    }
}
