namespace Rallevex.EnterpriseServices.DataDictionary {
	/// <summary>
	///     Represents a uniquess definition.
	/// </summary>
	public sealed class UniqueDef : NamePair {
			/// <summary>
			/// Only the physical name is given; the second name passed to NamePair is null.
			/// </summary>
			public UniqueDef(string phyName) : base(phyName, null) {
			}
	}
}
