using Rallevex.Drawing;
using Rallevex.EnterpriseServices.SimpleScript;

namespace Rallevex.EnterpriseServices.Calc
{
    /// <summary>
    /// Reads the values of a block of cells as a Matrix, [0, 0] being the block's left-top cell.
    /// </summary>
    internal sealed class MatrixRef : IExpression
    {
        private readonly Rect mRect;

        public MatrixRef(Rect rect)
        {
            mRect = rect;
        }

        public Rect Rect
        {
            get { return mRect; }
        }

        public object Compute(Runner runner)
        {
            return Read((Sheet)runner, mRect);
        }

        internal static Matrix Read(Sheet sheet, Rect rect)
        {
            var result = new Matrix(rect.Width, rect.Height);
            result.ForeachXY(delegate(int x, int y)
            {
                result[x, y] = sheet[rect.X + x, rect.Y + y].Value;
            });
            return result;
        }
    }
}
