/*
 * Makes an update task bound to one domain object.
 */
using System;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks {
    interface IDmoUpdaterFactory {
        IDmoObjectTask CreateUpdater(Object dmoObject);
    }
}
