/*
 * The main domain-object session. It runs raw SQL given as a string with parameters or as a
 * SqlExecutor, and performs direct Insert, Load, Update and Delete. It runs DmoQuery and DQueryDom
 * queries, and queues changes with AddNew, AddUpdate and AddDelete, alongside a Go method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2 {
    public interface IDmoSession : IDmoSessionBase {
        void ExecuteSqlNonQuery(string sql);
        void ExecuteSqlNonQuery(string sql, string paramList, params object[] sqlParmas);

        void ExecuteSqlNonQuery(SqlExecutor sql);

        object ExecuteSqlScalar(string sql);
        object ExecuteSqlScalar(string sql, string paramList, params object[] sqlParmas);

        object ExecuteSqlScalar(SqlExecutor sql);

        void Insert(Object dmoObject);

        object Load(IDmoIdentity id);

        void Update(Object dmoObject);

        void Delete(Object dmoObject);

        void Delete(IDmoIdentity id);

        object ExecuteScalar(DmoQuery query);

        /// <summary>
        /// 这个 DataReader 对象只能被读取一次
        /// </summary>
        IEnumerable ExecuteReader(DmoQuery query);
        /// <summary>
        /// ExecuteList returns an IList, while Fill writes the results into a list the caller
        /// passes in.
        /// </summary>
        IList ExecuteList(DmoQuery query);
        void Fill(IList list, DmoQuery query);
        /// <summary>
        /// The three ExecuteNonQuery overloads take delete, update and insert-select doms.
        /// </summary>
        void ExecuteNonQuery(DQDeleteDom dom);
        void ExecuteNonQuery(DQUpdateDom dom);
        void ExecuteNonQuery(DQInsertSelectDom dom);

        /// <summary>
        /// 装载域对象
        /// </summary>
        object Load(IDmoIdentity id, LoadOption option);

        void AddNew(Object dmoObject);
        void AddDelete(Object dmoObject);
        void AddDelete(IDmoIdentity id);
        void AddUpdate(Object dmoObject);
        

        void AttachDmoCollection(DmoCollectionBase collection);

        /// <summary>
        /// A DQueryDom query returns an IDQDataReader, whereas the DmoQuery overload returns a
        /// plain IEnumerable.
        /// </summary>
        IDQDataReader ExecuteReader(DQueryDom dquery);
        object ExecuteScalar(DQueryDom dquery);

        void Go();

        void AddInsertOrUpdate(Object dmoObject);
        void AddUpdateOrInsert(Object dmoObject);
    }

}
