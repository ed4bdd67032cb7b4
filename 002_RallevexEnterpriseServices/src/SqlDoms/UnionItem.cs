using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
	/// <summary>
	/// UnionList中的单元项
	/// </summary>
    [Serializable]
	public class UnionItem : ISqlDom
	{
		/// <summary>
		/// 创建对象
		/// </summary>
		public UnionItem() : this(null, UnionType.All)
		{
		}

		/// <summary>
		/// 创建对象
		/// </summary>
		public UnionItem(SelectDom select, UnionType type)
		{
			mSelect = select;
			mType = type;
		}

		private SelectDom mSelect;

		/// <summary>
		/// 获取或设置要连接的SelectDom
		/// </summary>
		public SelectDom Select
		{
			get
			{
				return mSelect;
			}
			set
			{
				mSelect = value;
			}
		}

		private UnionType mType;
		/// <summary>
		/// 连接类型。
		/// </summary>
		/// <seealso cref="UnionType"/>
		public UnionType Type
		{
			get
			{
				return mType;
			}
			set
			{
				mType = value;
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
			// A null Select writes nothing and reports NoContent, so the collection can skip it.
			if (Select == null)
				return BuildStates.NoContent;

			// Any type other than All writes plain UNION, which removes duplicate rows.
			if (Type == UnionType.All)
				context.Append("ALL ");

			((ISqlDom)Select).Build(context);
			return BuildStates.None;
		}

		#endregion
	}
}
