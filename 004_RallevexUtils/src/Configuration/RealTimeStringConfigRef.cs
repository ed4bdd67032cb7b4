/*
 * Defines a string configuration reference that compares old and new values by exact ordinal
 * equality.
 */
using System;

namespace Rallevex.Utils.Configuration
{
	[ConfigurationItemRef(ItemDataType.String)]
	public class RealTimeStringConfigRef : RealTimeConfigRefBase<string>
	{
		public RealTimeStringConfigRef(string defaultValue) : this((string)null, defaultValue) { }
		/// <summary>
		/// Ordinal equality is case-sensitive and culture-free, so values differing only in letter
		/// case count as different.
		/// </summary>
		public RealTimeStringConfigRef(string name, string defaultValue) : base(name, defaultValue, StringComparer.Ordinal.Equals) { }
	}
}
