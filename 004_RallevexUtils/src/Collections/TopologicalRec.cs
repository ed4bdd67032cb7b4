/*
 * Node for a topological ordering: one data item plus a mutable set of the records it depends on,
 * compared by reference.
 */
namespace Rallevex.Utils.Collections
{
	using System.Collections.Generic;

	/// <summary>
	/// 表示一条拓扑结果当中的记录
	/// </summary>
	public sealed class TopologicalRec<T>
	{
		private readonly T mData;

		private readonly ISet<TopologicalRec<T>> mDependsOn = new HashSet<TopologicalRec<T>>();

		public TopologicalRec(T data)
		{
			mData = data;
		}

		public T Data => mData;

		public ISet<TopologicalRec<T>> DependsOn => mDependsOn;
	}
}
