/*
 * Registers a configuration reference holding a string-to-string hashtable, tied to the
 * string-hashtable data type through its attribute.
 */
namespace Rallevex.Utils.Configuration
{
	[ConfigurationItemRef(ItemDataType.StringHashtable)]
	public class RealTimeStringHashtableConfigRef : RealTimeHashtableConfigRefBase<string, StringHashtable> {
		public RealTimeStringHashtableConfigRef() { }
		/// <summary>
		/// Passes a null name and keeps only the given default table.
		/// </summary>
		public RealTimeStringHashtableConfigRef(StringHashtable defaultValue) : this((string)null, defaultValue) { }
		internal RealTimeStringHashtableConfigRef(string name, StringHashtable defaultValue) : base(name, defaultValue) { }
	}
}
