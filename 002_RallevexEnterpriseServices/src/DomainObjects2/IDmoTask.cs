/*
 * A unit of work that runs against an IDmoSessionService.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2 {
    public interface IDmoTask {
        void Execute(IDmoSessionService session);
    }
}
