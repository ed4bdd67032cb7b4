/*
 * Builds SQL text and collects a SqlParameter for each placeholder it writes. AppendParameter
 * declares a parameter typed from a MetaType without a value. AppendVariable binds the given
 * value. Both write the new parameter's name into the text.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using Rallevex.EnterpriseServices.DbFactories;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
	/// <summary>
	/// 供查询使用的 sql 构建器。
	/// </summary>
	internal sealed class DQuerySqlBuffer : SqlBuffer
	{
		private readonly List<SqlParameter> mParameters = new List<SqlParameter>();
		private int mVarCounter;

		public IEnumerable<SqlParameter> Parameters
		{
			get
			{
				return this.mParameters;
			}
		}

		public void AppendIf(bool ifFlag, string s)
		{
			if (ifFlag)
			{
				base.Append(s);
			}
		}

		public void AppendParameter(MetaType type)
		{
			string paramName = NewParamName();
			mParameters.Add(new SqlParameter(paramName, type.SqlDbType));
			base.Append(paramName);
		}

		public void AppendVariable(object val)
		{
			string paramName = NewParamName();
			mParameters.Add(new SqlParameter(paramName, val));
			base.Append(paramName);
		}

		private string NewParamName()
		{
			// Pre-increment starts the names at @P1, so the first call gives @P1 and the second
			// @P2, each unique within this buffer.
			return "@P" + ++mVarCounter;
		}
	}
}
