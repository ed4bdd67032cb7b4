/*
 * Declares what a SQL helper offers on one connection: executes that return affected rows, a
 * single value, a reader, a filled DataSet or a filled list. Each takes either dynamic parameters
 * named in paramList or caller-built parameters, and one transaction can be begun, committed or
 * rolled back. Through its base interfaces it reports its provider and server type and is
 * disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Rallevex.Utils.Data
{
    /// <summary>
    /// Runs SQL on one connection, optionally inside one transaction. paramList names the
    /// dynamic parameters ("%1;%2,int", see SqlUtil.FillParam) that sqlParams fill.
    /// </summary>
    public interface ISqlUtil : IMultiDbEnabled, IDisposable
    {
        int ExecuteNonQuery(string sql);

        int ExecuteNonQuery(string sql, string paramList, params object[] sqlParams);

        int ExecuteNonQuery(string sql, IEnumerable<IDbDataParameter> parameters);

        object ExecuteScalar(string sql);

        object ExecuteScalar(string sql, string paramList, params object[] sqlParams);

        object ExecuteScalar(string sql, IEnumerable<IDbDataParameter> parameters);

        IDataReader ExecuteReader(string sql);

        IDataReader ExecuteReader(string sql, string paramList, params object[] sqlParams);

        /// <summary>
        /// The caller owns the returned reader and must dispose it.
        /// </summary>
        IDataReader ExecuteReader(string sql, IEnumerable<IDbDataParameter> parameters);

        DataSet ExecuteSql(string sql, IEnumerable<IDbDataParameter> parameters);

        void ExecuteSql(string sql, string newTableName, DataSet ds, IEnumerable<IDbDataParameter> parameters);

        void FillList(string sql, IList list, IEnumerable<IDbDataParameter> parameters);

        /// <summary>
        /// Commit or Rollback end the transaction that this begins.
        /// </summary>
        void BeginTransaction(IsolationLevel iso);

        void Commit();

        void Rollback();
    }
}
