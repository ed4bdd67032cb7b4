/*
 * Makes an insert task bound to one domain object.
 */
using System;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks {
    interface IDmoInserterFactory {
        IDmoObjectTask CreateInserter(Object dmoObject);
    }
}
