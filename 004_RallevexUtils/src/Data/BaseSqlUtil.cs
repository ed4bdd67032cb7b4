/*
 * Runs SQL through one ADO.NET connection and at most one transaction, leaving the
 * provider-specific parts (parameter types, the time-out key, exception wrapping) to the static
 * TService. Each public execute first calls validDisposed and then Current, which opens the
 * connection if it is closed and pairs it with the open transaction. Commands are then built by
 * NewCommand so they join that transaction, and they take either caller-built parameters or
 * dynamic ones named in paramList, which GetCommand rewrites into "@Pn" names. Provider exceptions
 * of type TException become SqlUtilException through TService, and Dispose rolls back anything
 * still open before disposing the connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;

namespace Rallevex.Utils.Data
{
    /// <summary>
    /// ADO.NET engine of SqlUtil and OleDbSqlUtil: one connection, opened on first use, and at
    /// most one transaction on it. Provider errors are wrapped by TService into SqlUtilException.
    /// </summary>
    public abstract class BaseSqlUtil<TConnection, TTransaction, TCommand, TDataAdapter, TDbType, TParameter, TException, TService> : ISqlUtil
        where TConnection : DbConnection
        where TTransaction : DbTransaction
        where TCommand : DbCommand, new()
        where TDataAdapter : DbDataAdapter, new()
        where TDbType : struct
        where TParameter : DbParameter
        where TException : Exception
        where TService : ISqlUtilService<TDbType, TParameter, TException>, new()
    {
        /// <summary>
        /// Created once per closed generic type and shared by every instance and by the static
        /// helpers.
        /// </summary>
        protected static readonly TService mService = new TService();

        /// <summary>
        /// Maps type names to a sample value of the matching .NET type, so ParseDbType can ask
        /// TService for the provider type of that value.
        /// </summary>
        private static readonly Dictionary<string, object> mTypeSamples = CreateTypeSamples();

        private readonly TConnection mConnection;
        /// <summary>
        /// Null when no transaction is open; BeginTransaction sets it, and Commit and SafeRollback
        /// dispose and clear it.
        /// </summary>
        private TTransaction mTransaction;
        /// <summary>
        /// Set only by Dispose; validDisposed checks it before the execute and transaction calls.
        /// </summary>
        private bool mDisposed;

        protected BaseSqlUtil(TConnection con)
        {
            mConnection = con;
        }

        public TConnection Connection
        {
            get { return mConnection; }
        }

        public abstract DbProviderType DbProvider { get; }

        public abstract DbmsType DBMS { get; }

        /// <summary>
        /// The connection, opened if it is not yet, with the current transaction.
        /// </summary>
        protected Context Current
        {
            get
            {
                // Only a Closed connection is opened here; any other state is passed on as it is.
                if (mConnection.State == ConnectionState.Closed)
                {
                    try
                    {
                        mConnection.Open();
                    }
                    catch (TException e)
                    {
                        throw mService.WrapException(e);
                    }
                }
                // A new Context each time, capturing the transaction as it is now, so commands
                // made from it join that transaction.
                return new Context(mConnection, mTransaction);
            }
        }

        protected void validDisposed()
        {
            if (mDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        #region Execute

        public int ExecuteNonQuery(string sql)
        {
            // With an empty paramList, GetCommand skips parameter handling, so the empty params
            // array is never checked against it.
            return ExecuteNonQuery(sql, string.Empty);
        }

        public int ExecuteNonQuery(string sql, string paramList, params object[] sqlParams)
        {
            return Execute(sql, paramList, sqlParams, cmd => cmd.ExecuteNonQuery());
        }

        public int ExecuteNonQuery(string sql, IEnumerable<IDbDataParameter> parameters)
        {
            return Execute(sql, parameters, cmd => cmd.ExecuteNonQuery());
        }

        public object ExecuteScalar(string sql)
        {
            return ExecuteScalar(sql, string.Empty);
        }

        public object ExecuteScalar(string sql, string paramList, params object[] sqlParams)
        {
            return Execute(sql, paramList, sqlParams, cmd => cmd.ExecuteScalar());
        }

        public object ExecuteScalar(string sql, IEnumerable<IDbDataParameter> parameters)
        {
            return Execute(sql, parameters, cmd => cmd.ExecuteScalar());
        }

        public IDataReader ExecuteReader(string sql)
        {
            return ExecuteReader(sql, string.Empty);
        }

        public IDataReader ExecuteReader(string sql, string paramList, params object[] sqlParams)
        {
            validDisposed();
            try
            {
                // This does not use Execute: the command is disposed once doExecuteReader returns,
                // but the reader stays with the caller, who must dispose it, and PerfBench times
                // only the ExecuteReader call, not the reading of rows.
                return doExecuteReader(Current, sql, paramList, sqlParams);
            }
            catch (TException e)
            {
                throw mService.WrapException(e);
            }
        }

        public IDataReader ExecuteReader(string sql, IEnumerable<IDbDataParameter> parameters)
        {
            // The parameters are cleared off the command as soon as ExecuteReader returns, before
            // the caller reads any rows.
            return Execute(sql, parameters, cmd => cmd.ExecuteReader());
        }

        public DataSet ExecuteSql(string sql, IEnumerable<IDbDataParameter> parameters)
        {
            var ds = new DataSet();
            // A null table name makes the adapter use its default table naming.
            ExecuteSql(sql, null, ds, parameters);
            return ds;
        }

        /// <summary>
        /// Fills ds with the result; under newTableName when it is given.
        /// </summary>
        public void ExecuteSql(string sql, string newTableName, DataSet ds, IEnumerable<IDbDataParameter> parameters)
        {
            Execute(sql, parameters, cmd =>
            {
                using (TDataAdapter adapter = new TDataAdapter())
                {
                    // The adapter only borrows cmd; Execute still disposes the command after the
                    // adapter is done.
                    adapter.SelectCommand = cmd;
                    return string.IsNullOrEmpty(newTableName) ? adapter.Fill(ds) : adapter.Fill(ds, newTableName);
                }
            });
        }

        /// <summary>
        /// Adds the first column of every row to list.
        /// </summary>
        public void FillList(string sql, IList list, IEnumerable<IDbDataParameter> parameters)
        {
            // The reader is disposed even when list.Add throws partway through.
            using (IDataReader r = ExecuteReader(sql, parameters))
            {
                while (r.Read())
                {
                    // DBNull becomes null, so list must accept null as well as the column's type.
                    list.Add(r.IsDBNull(0) ? null : r.GetValue(0));
                }
            }
        }

        #endregion

        #region Transaction

        public void BeginTransaction(IsolationLevel iso)
        {
            validDisposed();
            // Only one transaction at a time: a second BeginTransaction without Commit or Rollback
            // fails this check.
            PCheck.Assert(mTransaction == null, "SqlUtil: 事务已经开始");
            // Taken before the try, so a failure to open is wrapped inside Current rather than
            // here.
            Context context = Current;
            try
            {
                mTransaction = (TTransaction)context.Connection.BeginTransaction(iso);
            }
            catch (TException e)
            {
                throw mService.WrapException(e);
            }
        }

        public void Commit()
        {
            validDisposed();
            PCheck.Assert(mTransaction != null, "SqlUtil: 没有开始的事务");
            try
            {
                mTransaction.Commit();
            }
            catch (TException e)
            {
                throw mService.WrapException(e);
            }
            finally
            {
                // The finally runs even when Commit throws, so after any Commit call no
                // transaction is held and a new one can begin.
                mTransaction.Dispose();
                mTransaction = null;
            }
        }

        public void Rollback()
        {
            validDisposed();
            PCheck.Assert(mTransaction != null, "SqlUtil: 没有开始的事务");
            try
            {
                // Unlike SafeRollback used on its own, provider errors here are wrapped; either
                // way, the transaction is forgotten.
                SafeRollback();
            }
            catch (TException e)
            {
                throw mService.WrapException(e);
            }
        }

        /// <summary>
        /// Rolls back the open transaction, if any, and forgets it even when the rollback fails.
        /// Provider errors pass through unwrapped, for overrides to filter.
        /// </summary>
        internal virtual void SafeRollback()
        {
            // Does nothing when no transaction is open, which lets Dispose call it
            // unconditionally.
            if (mTransaction == null) return;
            try
            {
                mTransaction.Rollback();
            }
            finally
            {
                mTransaction.Dispose();
                mTransaction = null;
            }
        }

        #endregion

        /// <summary>
        /// Rolls back a transaction left open, then closes the connection.
        /// </summary>
        public void Dispose()
        {
            // A second Dispose does nothing.
            if (mDisposed) return;
            try
            {
                SafeRollback();
            }
            finally
            {
                // The connection is disposed and mDisposed is set even when the rollback throws;
                // that exception then leaves Dispose unwrapped.
                mConnection.Dispose();
                mDisposed = true;
            }
        }

        #region Helpers

        /// <summary>
        /// The provider type named by typeName (see SqlUtil.FillParam): a .NET or database type
        /// name, case-insensitive, with an optional "[n]" size; an unknown name gives the
        /// provider's string type.
        /// </summary>
        public static TDbType ParseDbType(string typeName)
        {
            // Example: " int[4] " trims to "int[4]", and the bracket cut below leaves "int".
            string name = typeName.Trim();
            int bracket = name.IndexOf('[');
            if (bracket >= 0)
            {
                name = name.Substring(0, bracket);
            }
            TDbType dbType;
            // Enum names come first, ignoring case; IsDefined rejects numeric text that TryParse
            // accepts but that matches no member, such as "999" when no member has that value.
            if (Enum.TryParse(name, true, out dbType) && Enum.IsDefined(typeof(TDbType), dbType))
            {
                return dbType;
            }
            object sample;
            // A name the enum lacks falls back to the sample table, e.g. "int4" gives an Int32
            // zero, and TService picks the provider type for that value.
            if (mTypeSamples.TryGetValue(name, out sample))
            {
                return mService.ToDbType(sample);
            }
            // An unknown name is typed as TService types a string value.
            return mService.ToDbType(string.Empty);
        }

        private static Dictionary<string, object> CreateTypeSamples()
        {
            // Keys compare case-insensitively, so "NVARCHAR" finds the string sample just like
            // "nvarchar".
            var samples = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (string n in new[] { "byte", "tinyint" }) samples[n] = (byte)0;
            foreach (string n in new[] { "int16", "smallint", "int2" }) samples[n] = (short)0;
            foreach (string n in new[] { "int32", "int", "int4" }) samples[n] = 0;
            foreach (string n in new[] { "int64", "bigint", "int8" }) samples[n] = 0L;
            foreach (string n in new[] { "single", "real", "float4" }) samples[n] = 0F;
            foreach (string n in new[] { "double", "float", "float8" }) samples[n] = 0D;
            foreach (string n in new[] { "decimal", "numeric" }) samples[n] = 0M;
            foreach (string n in new[] { "string", "nvarchar" }) samples[n] = string.Empty;
            foreach (string n in new[] { "datetime", "smalldatetime" }) samples[n] = DateTime.MinValue;
            foreach (string n in new[] { "guid", "uniqueidentifier" }) samples[n] = Guid.Empty;
            foreach (string n in new[] { "binary", "varbinary", "image" }) samples[n] = new byte[0];
            return samples;
        }

        /// <summary>
        /// Times one database call in SqlMonitor, and records it in SqlUtilTracer.PerfRec when
        /// EnablePerfLog is on.
        /// </summary>
        protected static IDisposable PerfBench(TConnection con, string name)
        {
            // The connection's hash code serves as its id in the monitor records.
            return new PerfBenchScope(con.GetHashCode(), name);
        }

        private sealed class PerfBenchScope : IDisposable
        {
            private readonly SqlExecutingRec mRec;

            public PerfBenchScope(int connectionId, string sql)
            {
                mRec = SqlMonitor.StartExecute(connectionId, sql);
            }

            public void Dispose()
            {
                // EndExecute runs before the flag is checked, so the monitor record is always
                // closed; the trace copy is only added while perf logging is on.
                SqlMonitor.EndExecute(mRec);
                if (SqlUtilTracer.EnablePerfLog)
                {
                    SqlUtilTracer.PerfRec.Records.Add(new SqlUtilTraceRec(mRec.ConnectionId, mRec.Sql, mRec.ElapsedTicks));
                }
            }
        }

        /// <summary>
        /// Runs one command on the current connection (with the dynamic parameters of paramList),
        /// timed by PerfBench; provider errors are wrapped.
        /// </summary>
        private T Execute<T>(string sql, string paramList, object[] sqlParams, Func<TCommand, T> run)
        {
            return Execute(sql, context => GetCommand(context, sql, paramList, sqlParams), run);
        }

        /// <summary>
        /// As above with the caller's parameters, which are taken off the command afterwards so
        /// that the caller may use them again.
        /// </summary>
        private T Execute<T>(string sql, IEnumerable<IDbDataParameter> parameters, Func<TCommand, T> run)
        {
            return Execute(sql, context => GetCommand(context, sql, parameters), cmd =>
            {
                try
                {
                    return run(cmd);
                }
                finally
                {
                    // In finally, so the parameters are detached from the command even when run
                    // throws.
                    cmd.Parameters.Clear();
                }
            });
        }

        private T Execute<T>(string sql, Func<Context, TCommand> newCommand, Func<TCommand, T> run)
        {
            validDisposed();
            // Read outside the try; open errors are already wrapped inside Current.
            Context context = Current;
            try
            {
                using (TCommand cmd = newCommand(context))
                {
                    // Nested inside the command's using, so the bench closes before the command is
                    // disposed and times only run.
                    using (PerfBench(context.Connection, sql))
                    {
                        return run(cmd);
                    }
                }
            }
            catch (TException e)
            {
                throw mService.WrapException(e);
            }
        }

        protected static IDataReader doExecuteReader(Context context, string sql, string paramList, params object[] sqlParams)
        {
            using (TCommand cmd = GetCommand(context, sql, paramList, sqlParams))
            {
                using (PerfBench(context.Connection, sql))
                {
                    return cmd.ExecuteReader();
                }
            }
        }

        /// <summary>
        /// A command on the context's connection and transaction, with the time-out from the
        /// configuration key TService.TimeoutConfigName. Each dynamic parameter of paramList
        /// ("%1;%2,int") becomes a real parameter "@P1", "@P2" whose type comes from its type
        /// name or else from its value.
        /// </summary>
        protected static TCommand GetCommand(Context context, string sql, string paramList, params object[] sqlParams)
        {
            TCommand cmd = NewCommand(context);
            if (string.IsNullOrEmpty(paramList))
            {
                cmd.CommandText = sql;
                return cmd;
            }
            string[] pnames = paramList.Split(';');
            // Example: paramList "%1;%2,int" splits into two entries, so sqlParams must hold
            // exactly two values.
            PCheck.Assert(pnames.Length == sqlParams.Length, "SqlUtil: 动态参数的参数名称和实际参数的数量不一致(sql/paramList: '{0}'/'{1}')", sql, paramList);
            // Longer names first, so %11 is replaced before %1.
            var order = new int[pnames.Length];
            for (int i = 0; i < order.Length; i++) order[i] = i;
            // Sorts indexes by the name part in descending ordinal order; e.g. names %1, %2, %11
            // come out as %2, %11, %1, so "%11" is replaced before "%1".
            Array.Sort(order, (x, y) => -string.CompareOrdinal(pnames[x].Split(',')[0], pnames[y].Split(',')[0]));
            var text = new System.Text.StringBuilder(sql);
            foreach (int i in order)
            {
                string[] segs = pnames[i].Split(',');
                // TrimStart drops the leading '%', so "%2" becomes "@P2"; the sql text and the
                // parameter below use the same name.
                string pname = "@P" + segs[0].TrimStart('%');
                text.Replace(segs[0], pname);
            }
            for (int i = 0; i < pnames.Length; i++)
            {
                string[] segs = pnames[i].Split(',');
                var p = (TParameter)cmd.CreateParameter();
                p.ParameterName = "@P" + segs[0].TrimStart('%');
                object value = sqlParams[i];
                // A type name after the comma wins, e.g. "%2,int" passes "int" to ParseDbType;
                // without one, TService derives the type from the value itself.
                mService.SetParameterDbType(p, segs.Length > 1 ? ParseDbType(segs[1]) : mService.ToDbType(value));
                // A null value is sent as DBNull.
                p.Value = value ?? DBNull.Value;
                cmd.Parameters.Add(p);
            }
            // Parameters were added in paramList order, not in the sorted order used for the text
            // replacement.
            cmd.CommandText = text.ToString();
            return cmd;
        }

        private static TCommand GetCommand(Context context, string sql, IEnumerable<IDbDataParameter> parameters)
        {
            TCommand cmd = NewCommand(context);
            cmd.CommandText = sql;
            foreach (IDbDataParameter p in parameters)
            {
                // The caller's own parameter objects are added, not copies, which is why Execute
                // clears them off afterwards.
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        private static TCommand NewCommand(Context context)
        {
            var cmd = new TCommand();
            cmd.Connection = context.Connection;
            cmd.Transaction = context.Transaction;
            // Read from the app settings for every command, in seconds; when the key is missing,
            // 30 is used.
            cmd.CommandTimeout = Config.GetConfig(mService.TimeoutConfigName, 30);
            return cmd;
        }

        #endregion

        /// <summary>
        /// A connection with the transaction commands must join (null when there is none).
        /// </summary>
        protected sealed class Context
        {
            public readonly TConnection Connection;
            /// <summary>
            /// Null when no transaction was open as Current built this context.
            /// </summary>
            public readonly TTransaction Transaction;

            public Context(TConnection connection, TTransaction transaction)
            {
                Connection = connection;
                Transaction = transaction;
            }
        }
    }
}
