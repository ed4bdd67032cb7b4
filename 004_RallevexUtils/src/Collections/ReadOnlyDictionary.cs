/*
 * Read-only dictionary over DictionaryBase whose OnChange override throws a RallevexLibException
 * saying the collection may not be modified, and which reports IsReadOnly as true.
 */
namespace Rallevex.Utils.Collections
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;

	[SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly")]
	[Serializable]
	public sealed class ReadOnlyDictionary<TKey, TValue> : DictionaryBase<TKey, TValue>
	{
		public ReadOnlyDictionary(IDictionary<TKey, TValue> dict) : base(dict)
		{
		}

		protected override void OnChange()
		{
			throw new RallevexLibException("[ReadonlyDictionary] 集合不允许修改");
		}

		public override bool IsReadOnly
		{
			get
			{
				return true;
			}
		}
	}
}
