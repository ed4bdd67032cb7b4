/*
 * SQL value and weekday nodes. ConstExpression turns a .NET value into NULL or a new variable, and
 * the two weekday functions wrap their argument in DATEPART or DATENAME with weekday as the date
 * part. Each node writes into the shared BuildContext and returns BuildStates.None.
 */
using System;

using Rallevex.Utils;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.SqlDoms
{
	#region Implementions

	/// <summary>
	/// 变量
	/// </summary>
    [Serializable]
	internal sealed class ConstExpression : WithPriority, ISqlDom
	{
		private readonly object mValue;
		internal ConstExpression(object value)
		{
			mValue = value;
		}

		public object Value
		{
			get
			{
				return mValue;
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
			// A null value is written as the literal NULL and adds no variable. Any other value,
			// including an empty string or zero, goes to AppendNewVariable, which receives the
			// value itself.
			if (Value == null)
				context.Append("NULL");
			else
				context.AppendNewVariable(Value);
			return BuildStates.None;
		}

		#endregion

		#region WithPriority Members

		/// <summary>
		/// Priority is fixed at 0 for every constant, whatever its value.
		/// </summary>
		int WithPriority.Priority
		{
			get
			{
				return 0;
			}
		}

		#endregion
	}

	/// <summary>
	/// 抽取星期函数<para/>
	/// 1-7对应周日-周六
	/// </summary>
    [Serializable]
	internal sealed class WeekdayFunc : ISqlDom
	{
		private readonly ISqlDom mArgument;

		public WeekdayFunc(ISqlDom argument)
		{
			mArgument = argument;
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
			// This text does not depend on the context's provider, unlike SubStrFunction. For
			// example, an argument rendering as col gives DATEPART(weekday,col).
			context.Append("DATEPART(weekday,");
			mArgument.Build(context);
			context.Append(")");
			return BuildStates.None;
		}

		#endregion
	}

	/// <summary>
	/// 抽取星期函数<para/>
	/// 返回星期名称：如Friday
	/// </summary>
	internal sealed class WeekdayNameFunc : ISqlDom
	{
		private readonly ISqlDom mArgument;
		public WeekdayNameFunc(ISqlDom argument)
		{
			mArgument = argument;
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
			// Same shape with DATENAME, which in SQL Server yields the day's name instead of a
			// number.
			context.Append("DATENAME(weekday,");
			mArgument.Build(context);
			context.Append(")");
			return BuildStates.None;
		}

		#endregion
	}

	#endregion
}
