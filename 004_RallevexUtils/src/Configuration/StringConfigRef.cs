/*
 * Defines a serializable configuration reference holding a single string value with a default.
 */
using System;

namespace Rallevex.Utils.Configuration
{
	[Serializable]
	[ConfigurationItemRef(ItemDataType.String)]
	public class StringConfigRef : ConfigRefBase<string>
	{
		/// <summary>
		/// Passes a null name through to the internal constructor.
		/// </summary>
		public StringConfigRef(string defaultValue) : this((string)null, defaultValue) { }
		internal StringConfigRef(string name, string defaultValeu) : base(name, defaultValeu) { }
	}
}
