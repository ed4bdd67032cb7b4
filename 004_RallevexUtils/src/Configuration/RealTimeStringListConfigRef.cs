/*
 * Registers a configuration reference whose value is a list of strings, tied to the string-list
 * data type through its attribute.
 */
using System.Collections.Generic;

namespace Rallevex.Utils.Configuration
{
	[ConfigurationItemRef(ItemDataType.StringList)]
	public class RealTimeStringListConfigRef : RealTimeListConfigRefBase<string>
	{
		public RealTimeStringListConfigRef() { }
		/// <summary>
		/// Passes a null name and keeps only the given default list.
		/// </summary>
		public RealTimeStringListConfigRef(IEnumerable<string> defaultValue) : this((string)null, defaultValue) { }
		internal RealTimeStringListConfigRef(string name, IEnumerable<string> defaultValue) : base(name, defaultValue) { }
	}
}
