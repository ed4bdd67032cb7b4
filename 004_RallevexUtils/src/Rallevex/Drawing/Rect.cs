using System.Collections.Generic;

namespace Rallevex.Drawing {
	/// <summary>
	/// A rectangle of whole points: its left-top point (X, Y), Width and Height. Immutable.
	/// </summary>
	public struct Rect
	{
		private readonly int mX;
		private readonly int mY;
		private readonly int mWidth;
		private readonly int mHeight;

		public Rect(int x, int y, int width, int height) {
			mX = x;
			mY = y;
			mWidth = width;
			mHeight = height;
		}

		public int X { get { return mX; } }

		public int Y { get { return mY; } }

		public int Width { get { return mWidth; } }

		public int Height { get { return mHeight; } }

		/// <summary>
		/// The rectangle from (x1, y1) to (x2, y2), both corners included: (0, 0)-(2, 1) is 3 wide and 2 high.
		/// </summary>
		public static Rect IncludingRightBottom(int x1, int y1, int x2, int y2) {
			return new Rect(x1, y1, x2 - x1 + 1, y2 - y1 + 1);
		}

		/// <summary>
		/// Every point of the rectangle, row by row.
		/// </summary>
		public IEnumerable<Point> GetPoints() {
			for (int y = mY; y < mY + mHeight; y++) {
				for (int x = mX; x < mX + mWidth; x++) {
					yield return new Point(x, y);
				}
			}
		}
	}
}
