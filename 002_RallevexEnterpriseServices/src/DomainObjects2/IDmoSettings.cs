/*
 * Database settings that create an ISqlUtil on demand.
 */
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DomainObjects2 {
    public interface IDmoSettings : IMultiDbEnabled{
        ISqlUtil CreateSqlUtil();
    }
}
