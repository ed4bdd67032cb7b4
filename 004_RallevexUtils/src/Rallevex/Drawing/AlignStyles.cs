namespace Rallevex.Drawing {
	/// <summary>
	/// Where content sits in its box: horizontal position, then vertical.
	/// </summary>
	public enum AlignStyles
	{
		LeftTop,
		MiddleTop,
		RightTop,
		LeftMiddle,
		MiddleMiddle,
		RightMiddle,
		LeftBottom,
		MiddleBottom,
		RightBottom
	}
}
