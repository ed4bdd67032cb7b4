/*
 * Declares a serializable, sealed hashtable whose values are strings.
 */
using System;
using System.Collections.Generic;

namespace Rallevex.Utils.Configuration
{
	[Serializable]
	public sealed class StringHashtable : HashtableBase<string>
	{
		public StringHashtable() { }
		/// <summary>
		/// Builds the table from the entries of an existing dictionary.
		/// </summary>
		public StringHashtable(IDictionary<string, string> dict) : base(dict) { }
	}
}
