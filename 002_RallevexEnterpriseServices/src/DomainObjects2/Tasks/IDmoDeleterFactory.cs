/*
 * Makes a delete task, one that reports its row count, for one object.
 */
using System;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks {
    interface IDmoDeleterFactory {
        IDeleteTask CreateDeleter(Object dmoObject);
    }
}
