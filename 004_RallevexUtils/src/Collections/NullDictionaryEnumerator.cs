/*
 * Supplies an IDictionaryEnumerator whose Entry, Key and Value getters all throw
 * NotSupportedException, while enumeration itself comes from the NullEnumerable base.
 */
namespace Rallevex.Utils.Collections
{
	using System;
	using System.Collections;
	using System.Diagnostics.CodeAnalysis;

	[SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly")]
	[Serializable]
	internal sealed class NullDictionaryEnumerator : NullEnumerable, IDictionaryEnumerator
	{
		public DictionaryEntry Entry
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public object Key
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public object Value
		{
			get
			{
				throw new NotSupportedException();
			}
		}
	}
}
