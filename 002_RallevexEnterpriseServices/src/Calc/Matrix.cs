using System;

namespace Rallevex.EnterpriseServices.Calc
{
    /// <summary>
    /// A rectangle of values, indexed [x, y] with x the column and y the row, both zero-based.
    /// </summary>
    public sealed class Matrix
    {
        private readonly object[,] mValues;

        public Matrix(int cols, int rows)
        {
            mValues = new object[cols, rows];
        }

        public int Cols
        {
            get { return mValues.GetLength(0); }
        }

        public int Rows
        {
            get { return mValues.GetLength(1); }
        }

        public object this[int x, int y]
        {
            get { return mValues[x, y]; }
            set { mValues[x, y] = value; }
        }

        public void ForeachXY(Action<int, int> action)
        {
            for (int x = 0; x < Cols; x++)
            {
                for (int y = 0; y < Rows; y++)
                {
                    action(x, y);
                }
            }
        }
    }
}
