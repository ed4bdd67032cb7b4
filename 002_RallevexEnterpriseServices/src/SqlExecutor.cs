/*
 * Pairs one SQL text with a keyed parameter collection and runs it through a given ISqlUtil,
 * passing both to the matching Execute or Fill method. Parameter values can be read or replaced by
 * position or by name before each run. Clone builds an executor over the same SQL with cloned
 * parameters, so the copy can carry different values. The executor also renders itself for PPrint
 * as the SQL plus a short description of each parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Rallevex.Utils;
using Rallevex.Utils.Collections;
using Rallevex.Utils.Data;

using PP = Rallevex.Utils.PPrint;

namespace Rallevex.EnterpriseServices
{
    public class SqlExecutor : IPPrintable
    {
        #region ctor
        public SqlExecutor(string sql) : this(sql, EnumerableUtil.Null<IDbDataParameter>())
		{
		}

		/// <summary>
		/// Parameters are added in enumeration order, so the numeric indexers follow that order.
		/// </summary>
		public SqlExecutor(string sql, IEnumerable<IDbDataParameter> parameters)
		{
            this.mSql = sql;
            this.mParameters = new DataParameterKeyedCollection();
            foreach (IDbDataParameter parameter in parameters)
            {
                mParameters.Add(parameter);
            }
		}
		#endregion

        private readonly DataParameterKeyedCollection mParameters;
        private readonly string mSql;

        #region public Properites

        public string Sql
        {
            get
            {
                return this.mSql;
            }
        }

        /// <summary>
        /// The indexers change only the Value of an existing parameter and never add one; a missing
        /// index or name is handled by the keyed collection.
        /// </summary>
        public object this[int index]
        {
            get
            {
                return mParameters[index].Value;
            }
            set
            {
                mParameters[index].Value = value;
            }
        }
        public object this[string name]
        {
            get
            {
                return mParameters[name].Value;
            }
            set
            {
                mParameters[name].Value = value;
            }
        }
        public IEnumerable<IDbDataParameter> Parameters
        {
            get
            {
                return mParameters;
            }
        }

        #endregion


        #region ExecuteXXX系列函数
        /// <summary>
        /// Each Execute method hands the stored SQL and the whole parameter collection to the
        /// same-purpose ISqlUtil call. Nothing here disposes the returned reader.
        /// </summary>
        public IDataReader ExecuteReader(ISqlUtil sqlUtil)
		{
			return sqlUtil.ExecuteReader(this.mSql, mParameters);
		}

		public int ExecuteNonQuery(ISqlUtil sqlUtil)
		{
			return sqlUtil.ExecuteNonQuery(this.mSql, mParameters);
		}

		public object ExecuteScaler(ISqlUtil sqlUtil)
		{
			return sqlUtil.ExecuteScalar(this.mSql, mParameters);
		}

        public DataSet ExecuteSql(ISqlUtil sqlUtil)
        {
            return sqlUtil.ExecuteSql(this.mSql, mParameters);
        }

        /// <summary>
        /// ISqlUtil takes the arguments in the order SQL, table name, DataSet, then parameters.
        /// </summary>
        public void ExecuteSql(ISqlUtil sqlUtil, DataSet ds, string newTableName)
        {
            sqlUtil.ExecuteSql(this.mSql, newTableName, ds, mParameters);
        }


        public void FillList(ISqlUtil sqlUtil, IList list)
        {
            sqlUtil.FillList(this.mSql, list, mParameters);
        }
        #endregion

        /// <summary>
        /// 复制构造
        /// </summary>
        /// <param name="from"></param>
        private SqlExecutor(SqlExecutor from)
        {
            // The SQL string is shared, but every parameter must implement ICloneable and is
            // replaced by its Clone() result. Values set through the copy's indexers therefore go
            // to the cloned parameter objects.
            this.mSql = from.Sql;
            this.mParameters = new DataParameterKeyedCollection();
            foreach (IDbDataParameter parameter in from.mParameters)
            {
                PCheck.Assert(parameter is ICloneable,
                    "查询参数对象'{0}'不支持ICloneable接口", parameter.GetType().FullName);
                this.mParameters.Add((IDbDataParameter)((ICloneable)parameter).Clone());
            }
        }

        /// <summary>
        /// 再生本对象的副本
        /// </summary>
        /// <returns></returns>
        public SqlExecutor Clone()
        {
            return new SqlExecutor(this);
        }

		object IPPrintable.ToPPrintable()
        {
            var result = new Dictionary<string, object>(2);
            result["sql"] = Sql;
            // Each parameter becomes a string through PPrintParameter, and the list is built with
            // ToList at print time.
            result["params"] = Parameters.Select<IDbDataParameter, object>(PPrintParameter).ToList();
            return result;
        }

		private static object PPrintParameter(IDbDataParameter parameter)
		{
			// Printing requires SqlClient parameters: the cast throws InvalidCastException for any
			// other IDbDataParameter type.
			System.Data.SqlClient.SqlParameter sqlParameter = (System.Data.SqlClient.SqlParameter) parameter;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append('[');
			AppendNameValue(sb, "name", sqlParameter.ParameterName);
			sb.Append(", ");
			AppendNameValue(sb, "type", PPrintType(sqlParameter));
			sb.Append(']');
			return sb.ToString();
		}


		private static string PPrintType(System.Data.SqlClient.SqlParameter parameter)
		{
			// Gives the SqlDbType followed by " not null" when IsNullable is false. A non-nullable
			// Int parameter gives "Int not null", and a nullable NVarChar gives "NVarChar".
			return string.Concat(parameter.SqlDbType, parameter.IsNullable ? "" : " not null");
		}

		private static void AppendNameValue(System.Text.StringBuilder sb, System.String name, object value)
		{
			sb.Append(name);
			sb.Append(": ");
			sb.Append(PP.ToString(value, 80));
		}
    }
}
