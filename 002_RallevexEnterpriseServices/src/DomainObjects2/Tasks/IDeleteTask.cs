/*
 * A delete task on one object that reports how many rows it affected.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks {
    interface IDeleteTask : IDmoObjectTask {
        int RowAffetcted { get; }
    }
}
