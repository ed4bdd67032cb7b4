using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
	/// <summary>
	/// 复合语句。
	/// </summary>
	/// <remarks>
	/// <p>将若干语句混合为一条语句看待。</p>
	/// </remarks>
	public sealed class DQCompoundStatement : IDQStatement, IDQueryDom
	{
		private readonly IList<IDQStatement> mStatements = new List<IDQStatement>();

		internal DQCompoundStatement()
		{
		}

		/// <summary>
		/// Mutable list; callers add statements here after construction.
		/// </summary>
		internal IList<IDQStatement> Statements
		{
			get
			{
				return mStatements;
			}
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
			visitor.VisitCompoundStatement(this);
		}

		/// <summary>
		/// 建立查询树中的 JOIN 关系。
		/// </summary>
		public void BuildJoin()
		{
			// Builds joins statement by statement in list order; an empty list does nothing.
			foreach (IDQStatement statement in Statements)
			{
				statement.BuildJoin();
			}
		}
	}
}
