/*
 * SQL builder for domain objects. Each Create method builds a SqlExecutor for one operation, and
 * the matching Fill method loads it from an object or an identity.
 */
using System;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DomainObjects2 {
    interface IDmoSqlCreator {
        SqlExecutor CreateLoad(IMultiDbEnabled db);
        SqlExecutor CreateInsert();
        SqlExecutor CreateDelete();
        SqlExecutor CreateUpdate();

        void FillLoad(IDmoIdentity id, SqlExecutor sql);
        void FillInsert(Object dmoObject, SqlExecutor sql);
        void FillDelete(Object dmoObject, SqlExecutor sql);
        /// <summary>
        /// A delete can be filled from a whole object or from its identity alone.
        /// </summary>
        void FillDeleteById(IDmoIdentity id, SqlExecutor sql);
        void FillUpdate(Object dmoObject, SqlExecutor sql);
    }
}
