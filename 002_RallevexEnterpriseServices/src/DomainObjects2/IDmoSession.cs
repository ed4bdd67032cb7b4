/*
 * Interfaces that layer the session's abilities. IDmoSessionService is the narrow view that tasks
 * receive when they execute, and lets them queue more work. IDmoSession adds queued deletes and
 * inserts, raw SQL and query execution. IDmoSessionWithTransaction adds access to the transaction,
 * along with commit, rollback and disposal.
 */
using System.Collections;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DomainObjects2 {
    
    internal interface IDmoSessionService:IMultiDbEnabled, IDmoSessionBase {
        void AddTask(IDmoTask task);
        void AddInsertOrUpdate(object dmoObject);
        void AddUpdateOrInsert(object dmoObject);
    }
    
    internal interface IDmoSession :IDmoSessionService, IDmoSessionBase {
        
        void AddDelete(object dmoObject);
        void AddDelete(IDmoIdentity id);
        void AddNew(object dmoObject);

        void ExecuteSqlNonQuery(string sql);

        void ExecuteSqlNonQuery(string sql, string paramList, params object[] sqlParmas);
        object ExecuteSqlScalar(string sql);

        object ExecuteSqlScalar(string sql, string paramList, params object[] sqlParmas);
        
        IDQDataReader ExecuteReader(DQueryDom dquery);

        object ExecuteScalar(DQueryDom dquery);

        IList ExecuteList(DmoQuery query);
    }
    
    internal interface IDmoSessionWithTransaction: IDmoSession {
        IDmoTransaction Transaction { get; }

        void Commit();
        void Rollback();
        void Dispose();
    }
}
