/*
 * Renders a UNION statement: the QueryTableDom part first when set, then the items joined by a
 * newline and "UNION ", then the ordering text.
 */
using System;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.SqlDoms
{
	/// <summary>
	/// 表示UNION语法的SqlDom。
	/// </summary>
	[Serializable]
	public class UnionDom : ISqlDom, ISupportQueryTableDom
	{
		#region ISupportQueryTableDom Members

		private QueryTableDom ms;
		public QueryTableDom QueryTableDom
		{
			get
			{
				return ms;
			}
			set
			{
				ms = value;
			}
		}

		#endregion

		private readonly SqlDomCollection<ISqlDom> mItems = new SqlDomCollection<ISqlDom>("\nUNION ", 100);

		/// <summary>
		/// 获取联合对象
		/// </summary>
		public IList<ISqlDom> Items
		{
			get
			{
				return mItems;
			}
		}

		private OrderByDom mOrderBy = new OrderByDom();

		/// <summary>
		/// 排序项
		/// </summary>
		public OrderByDom OrderBy
		{
			get
			{
				return mOrderBy;
			}
			set
			{
				mOrderBy = value;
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
			if (QueryTableDom != null)
				QueryTableDom.Build(context);
			mItems.Build(context);
			
			// The buffer length is saved before OrderBy builds so that, when it produces content,
			// a newline can be inserted at that saved point. This puts the ordering text on its
			// own line after the last item. A NoContent result leaves the text untouched.
			int savedPos = context.mSB.Length;
			if (OrderBy.Build(context) != BuildStates.NoContent)
			{
				context.mSB.Insert(savedPos, "\n");
			}
			return BuildStates.None;
		}

		#endregion
	}
}
