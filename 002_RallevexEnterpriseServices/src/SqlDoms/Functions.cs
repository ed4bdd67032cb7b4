/*
 * Builds provider-specific substring calls and offers static factory methods for table, sub-query
 * and join sources. SubStrFunction holds three child nodes and writes them into the shared
 * BuildContext inside the function name chosen for the context's provider. TableSource only
 * forwards its arguments to the matching source constructors.
 */
using System;

using Rallevex.Utils;
using Rallevex.Utils.Data;


namespace Rallevex.EnterpriseServices.SqlDoms
{
	#region Implementions

	/// <summary>
	/// SubStr函数，根据数据库选择对应的函数名
	/// </summary>
    [Serializable]
	internal sealed class SubStrFunction : ISqlDom
	{
		private readonly ISqlDom mExpr;
		private readonly ISqlDom mStart;
		private readonly ISqlDom mLen;

		public SubStrFunction(ISqlDom expr, ISqlDom start, ISqlDom len)
		{
			mExpr = expr;
			mStart = start;
			mLen = len;
		}

		/// <summary>
		/// Picks the name from the context's DbProvider: SqlClient gives SUBSTRING and Oracle gives
		/// SUBSTR. Any other value goes to PCheck.UnknownEnumValue and then throws
		/// RallevexLibException, so no SQL text is written for it.
		/// </summary>
		private static string GetFunctionName(BuildContext context)
		{
			switch (context.Provider.DbProvider)
			{
				case DbProviderType.SqlClient:
					return "SUBSTRING";
				case DbProviderType.Oracle:
					return "SUBSTR";
				default:
					PCheck.UnknownEnumValue(context.Provider);
					throw new RallevexLibException("Internal error: 3d959fdb-b0e7-450e-8871-abd678990e1a");
			}
		}

		#region ISqlDom Members

		/// <summary>
		/// 转换成字符串。对象自己并不知道SQL的语法细节，需要使用传入的上下文来转换。
		/// </summary>
		/// <param name="context">提供转换所需的基本信息，并收集转换过程中的参数。</param>
		/// <returns>是否转换有效</returns>
		/// <seealso cref="BuildContext"/>
		public BuildStates Build(BuildContext context)
		{
			// The output is NAME(expr, start, len), with each argument written by its own Build
			// into the same context, so any variables they add join the context's collection. The
			// children's return states are ignored and None is always returned.
			context.Append(GetFunctionName(context));
			context.Append("(");
			mExpr.Build(context);
			context.Append(", ");
			mStart.Build(context);
			context.Append(", ");
			mLen.Build(context);
			context.Append(")");
			return BuildStates.None;
		}

		#endregion
	}

	#endregion
}

namespace Rallevex.EnterpriseServices.SqlDoms
{
	/// <summary>
	/// TableSource的工厂方法
	/// </summary>
	public static class TableSource
	{
		/// <summary>
		/// 指动态数据表
		/// </summary>
		/// <param name="table"></param>
		/// <returns></returns>
		public static TableTableSource Table(string table)
		{
			// Wraps a bare table name with no alias; the two-argument overload adds one.
			return new TableTableSource(table);
		}

		/// <summary>
		/// 指动态数据表带别名
		/// </summary>
		/// <param name="table"></param>
		/// <param name="alias"></param>
		/// <returns></returns>
		public static TableTableSource Table(string table, string alias)
		{
			return new TableTableSource(table, alias);
		}


		/// <summary>
		/// 指查询子语句
		/// </summary>
		/// <param name="query"></param>
		/// <returns></returns>
		public static SubQueryTableSource SubQuery(ISqlDom query)
		{
			return new SubQueryTableSource(query);
		}

		/// <summary>
		/// 指查询子语句带别名
		/// </summary>
		/// <param name="query"></param>
		/// <param name="alias"></param>
		/// <returns></returns>
		public static SubQueryTableSource SubQuery(ISqlDom query, string alias)
		{
			return new SubQueryTableSource(query, alias);
		}

        /// <summary>
        /// The four join helpers differ only in the JoinType handed to JoinTableSource; both tables
        /// and the condition are passed through as given.
        /// </summary>
        public static JoinTableSource InnerJoin(ISqlDom leftTable, ISqlDom rightTable, ISqlDom condition)
        {
            return new JoinTableSource(leftTable, rightTable, condition, JoinType.Inner);
        }
        public static JoinTableSource LeftJoin(ISqlDom leftTable, ISqlDom rightTable, ISqlDom condition)
        {
            return new JoinTableSource(leftTable, rightTable, condition, JoinType.Left);
        }
        public static JoinTableSource FullJoin(ISqlDom leftTable, ISqlDom rightTable, ISqlDom condition)
        {
            return new JoinTableSource(leftTable, rightTable, condition, JoinType.Full);
        }
        public static JoinTableSource RightJoin(ISqlDom leftTable, ISqlDom rightTable, ISqlDom condition)
        {
            return new JoinTableSource(leftTable, rightTable, condition, JoinType.Right);
        }
	}
}
