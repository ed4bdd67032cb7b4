namespace Rallevex.Drawing {
	/// <summary>
	/// How a line is drawn.
	/// </summary>
	public enum LineStyle
	{
		Solid,
		Dash,
		Dot,
		Double
	}
}
