namespace Rallevex.Utils.Collections
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;

	/// <summary>
	/// A read-only list of named items that can also be looked up by Name (ordinal,
	/// case-sensitive; the first of equal names wins).
	/// </summary>
	public sealed class StringKeyedCollection<T> : ReadOnlyCollection<T>, IStringKeyedCollection<T> where T : INamedItem
	{
		private readonly Dictionary<string, T> mByName = new Dictionary<string, T>(StringComparer.Ordinal);

		public StringKeyedCollection(IList<T> list) : base(list)
		{
			foreach (T item in list)
			{
				if (!this.mByName.ContainsKey(item.Name))
				{
					this.mByName.Add(item.Name, item);
				}
			}
		}

		public T this[string key]
		{
			get
			{
				T result;
				if (this.mByName.TryGetValue(key, out result))
				{
					return result;
				}
				throw new RallevexLibException("找不到名为'{0}'的元素", key);
			}
		}

		public bool Contains(string key)
		{
			return this.mByName.ContainsKey(key);
		}

		public bool TryGetValue(string key, out T item)
		{
			return this.mByName.TryGetValue(key, out item);
		}
	}
}
