/*
 * Defines a serializable configuration reference whose value is a sequence of strings.
 */
using System;
using System.Collections.Generic;
using Rallevex.Utils.Collections;

namespace Rallevex.Utils.Configuration
{
	[Serializable]
	[ConfigurationItemRef(ItemDataType.StringList)]
	public class StringListConfigRef : ConfigRefBase<IEnumerable<string>>
	{
		/// <summary>
		/// The parameterless constructor supplies the result of EnumerableUtil.Null&lt;string&gt;()
		/// as its default.
		/// </summary>
		public StringListConfigRef() : this(EnumerableUtil.Null<string>()) { }
		public StringListConfigRef(IEnumerable<string> defaultValue) : this((string)null, defaultValue) { }
		internal StringListConfigRef(string name, IEnumerable<string> defaultValue) : base(name, defaultValue) { }
	}
}
