/*
 * Holds the one inner expression that a single-argument function expression wraps, and passes join
 * resolution to it, so that the inner expression registers the joins it needs.
 */
using System;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{

	/// <summary>
	/// 复合表达式函数，部分实现
	/// </summary>
	[Serializable]
	public abstract class CompoundExpressionBase
	{
		private readonly IDQExpression mInner;

		protected CompoundExpressionBase(IDQExpression inner)
		{
			mInner = inner;
		}

		public IDQExpression Inner
		{
			get
			{
				return mInner;
			}
		}

		public void ResolveJoin(JoinManager joinMan)
		{
			mInner.ResolveJoin(joinMan);
		}

	}
}
