using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Rallevex.Drawing {	
	/// <summary>
	/// 一个点，用于描述逻辑坐标系中的一个点的 x, y 坐标位置。使用不可变设计。
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Point : IEquatable<Point>
	{ 
        /// <summary>
        /// Fields are readonly, so a Point never changes after construction; Add returns a new
        /// instance.
        /// </summary>
        private readonly int mX;
        private readonly int mY;

        /// <summary>
        /// 初始化Point结构的新实例。
        /// </summary>
        /// <param name="x">X坐标值。</param>
        /// <param name="y">Y坐标值。</param>
        public Point(int x, int y) {
            mX = x;
            mY = y;
        }

        /// <summary>
        /// 获取点的X坐标值。
        /// </summary>
        public int X { get { return mX; } }

        /// <summary>
        /// 获取点的Y坐标值。
        /// </summary>
        public int Y { get { return mY; } }

        /// <summary>
        /// 为该点的 X, Y 坐标添加指定的偏移量，返回一个新的Point实例。
        /// </summary>
        /// <param name="x">X坐标的偏移量。</param>
        /// <param name="y">Y坐标的偏移量。</param>
        /// <returns>偏移后的新实例。</returns>
        [DebuggerStepThrough()]
        public Point Add(int x, int y) {
            // Without overflow checking the sum wraps, e.g. int.MaxValue + 1 gives int.MinValue.
            return new Point(X + x, Y + y);
        }

        /// <summary>
        /// 将该 Point 的实例转换为可显示的字符串描述，使用国际化通用的形式。
        /// </summary>
        /// <returns>描述格式如 "({X}, {Y})"。</returns>
        [DebuggerStepThrough()]
        public override string ToString() {
            // Invariant culture keeps the output fixed, e.g. (-3, 5), whatever the current
            // culture.
            return "(" + X.ToString(CultureInfo.InvariantCulture)
                + ", " + Y.ToString(CultureInfo.InvariantCulture) + ")";
        }

        [DebuggerStepThrough()]
        public override int GetHashCode() {
            // Equal points always hash equal. Points with the same sum share a hash, e.g. (1,2)
            // and (2,1).
            return X + Y;
        }

        [DebuggerStepThrough()]
        public bool Equals(Point from) {
            return X == from.X && Y == from.Y;
        }

        [DebuggerStepThrough()]
        public override bool Equals(object from) {
            // Null or any object that is not a boxed Point compares unequal.
            if (from is Point) return Equals((Point)from);
            else return false;
        }
	}
}
