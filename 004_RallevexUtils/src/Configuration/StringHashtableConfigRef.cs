/*
 * Defines a serializable configuration reference whose value is a string hashtable, written in the
 * Key:Value;Key:Value form that the summary describes.
 */
using System;

namespace Rallevex.Utils.Configuration
{
	/// <summary>
	/// 	<para>Key1:Value1;Key2:Val2;...</para>
	/// 	<para>配置Hash基类</para>
	/// </summary>
	[Serializable]
	[ConfigurationItemRef(ItemDataType.StringHashtable)]
	public class StringHashtableConfigRef : HashtableConfigRefBase<string, StringHashtable>
	{
		public StringHashtableConfigRef() { }
		/// <summary>
		/// Passes a null name and keeps only the default table.
		/// </summary>
		public StringHashtableConfigRef(StringHashtable defaultValue) : this((string)null, defaultValue) { }
		internal StringHashtableConfigRef(string name, StringHashtable defaultValue) : base(name, defaultValue) { }
	}
}
