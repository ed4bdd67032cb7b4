/*
 * Holds a list of DQCTEItem entries as a statement node of the query tree. Callers edit the
 * entries through Items, visitors reach the node through Accept, and Clone builds a new node over
 * the cloned collection.
 */
using System;
using System.Collections.Generic;

using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
	[Serializable]
	public sealed class DQCTEDef : ICloneable, IDQStatement, IDQueryDom
	{
		private readonly CloneableCollection<DQCTEItem> mItems;

		internal DQCTEDef()
			: this(new CloneableCollection<DQCTEItem>())
		{
		}

		private DQCTEDef(CloneableCollection<DQCTEItem> items)
		{
			mItems = items;
		}

		public IList<DQCTEItem> Items
		{
			get
			{
				// Returns the backing collection itself, not a copy, so changes made through Items
				// alter this definition directly.
				return mItems;
			}
		}

		public object Clone()
		{
			return new DQCTEDef(mItems.Clone());
		}

		/// <summary>
		/// 遍历查询树（将访问方法分派给访问者）。
		/// </summary>
		/// <param name="visitor">查询树访问者。</param>
		/// <remarks>
		/// <p>实现访问者模式的元素接受方法。</p>
		/// </remarks>
		public void Accept(IDQueryDomVisitor visitor)
		{
			visitor.VisitCTEDef(this);
		}

		/// <summary>
		/// 建立查询树中的 JOIN 关系。
		/// </summary>
		public void BuildJoin()
		{
		}
	}
}
