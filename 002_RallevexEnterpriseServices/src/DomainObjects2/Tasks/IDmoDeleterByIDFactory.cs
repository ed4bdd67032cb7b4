/*
 * Makes a delete task from an identity, without needing the object.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks {
    interface IDmoDeleterByIDFactory {
        IDmoTask CreateDeleter(IDmoIdentity id);
    }
}
