/*
 * Registers a configuration reference whose value is a list of integers, matched to the
 * integer-list data type by its attribute.
 */
using System.Collections.Generic;

namespace Rallevex.Utils.Configuration
{
	[ConfigurationItemRef(ItemDataType.IntegerList)]
	public class RealTimeIntListConfigRef : RealTimeListConfigRefBase<int>
	{
		public RealTimeIntListConfigRef() { }
		/// <summary>
		/// A null name is passed on to the base, so only the default list is set here.
		/// </summary>
		public RealTimeIntListConfigRef(IEnumerable<int> defaultValue) : this((string)null, defaultValue) { }
		internal RealTimeIntListConfigRef(string name, IEnumerable<int> defaultValue) : base(name, defaultValue) { }
	}
}
