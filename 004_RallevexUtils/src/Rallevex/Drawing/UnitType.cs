namespace Rallevex.Drawing {
	/// <summary>
	/// The unit of a Unit length.
	/// </summary>
	public enum UnitType
	{
		Pixel,
		Point,
		Millimeter,
		Centimeter
	}
}
