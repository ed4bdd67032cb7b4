namespace Rallevex.Utils.Collections
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// A dictionary whose indexer, on a missing key, calls the loader and keeps its result.
	/// </summary>
	public sealed class OnLoadDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IDictionary<TKey, TValue>
	{
		private readonly Func<TKey, TValue> mLoader;

		public OnLoadDictionary(Func<TKey, TValue> loader)
		{
			PCheck.IsNotNullA(loader, "loader");
			this.mLoader = loader;
		}

		public new TValue this[TKey key]
		{
			get
			{
				TValue result;
				if (!this.TryGetValue(key, out result))
				{
					result = this.mLoader(key);
					base[key] = result;
				}
				return result;
			}
			set
			{
				base[key] = value;
			}
		}
	}
}
