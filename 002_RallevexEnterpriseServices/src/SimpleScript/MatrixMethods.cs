using System.Collections;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.Calc;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// Metaclass with class members: Matrix.sum(m) and the like. Columns and rows are counted from
    /// 0; the methods that change the shape return a new Matrix.
    /// </summary>
    internal static class MatrixMethods
    {
        /// <summary>
        /// The rows whose item in column col equals value.
        /// </summary>
        public static Matrix Select(Matrix m, int col, object value)
        {
            var rows = new List<int>();
            for (int y = 0; y < m.Rows; y++)
            {
                if (IsEqual(m[col, y], value))
                    rows.Add(y);
            }
            var result = new Matrix(m.Cols, rows.Count);
            result.ForeachXY(delegate(int x, int y)
            {
                result[x, y] = m[x, rows[y]];
            });
            return result;
        }

        /// <summary>
        /// Rows become columns.
        /// </summary>
        public static Matrix Rotate(Matrix m)
        {
            var result = new Matrix(m.Rows, m.Cols);
            m.ForeachXY(delegate(int x, int y)
            {
                result[y, x] = m[x, y];
            });
            return result;
        }

        public static Matrix AppendColumn(Matrix m, IList values)
        {
            return InsertColumn(m, m.Cols, values);
        }

        /// <summary>
        /// The new column takes the list's items from the top; rows past the list's end stay empty.
        /// </summary>
        public static Matrix InsertColumn(Matrix m, int col, IList values)
        {
            var result = new Matrix(m.Cols + 1, m.Rows);
            result.ForeachXY(delegate(int x, int y)
            {
                if (x < col)
                    result[x, y] = m[x, y];
                else if (x > col)
                    result[x, y] = m[x - 1, y];
                else if (y < values.Count)
                    result[x, y] = values[y];
            });
            return result;
        }

        /// <summary>
        /// The total of the numeric items, as the SUM function gives it.
        /// </summary>
        public static decimal Sum(Matrix m)
        {
            return BuiltinFunction.Sum(m);
        }

        /// <summary>
        /// Adds a last row that holds each column's total.
        /// </summary>
        public static Matrix AppendSum(Matrix m)
        {
            var result = new Matrix(m.Cols, m.Rows + 1);
            m.ForeachXY(delegate(int x, int y)
            {
                result[x, y] = m[x, y];
            });
            for (int x = 0; x < m.Cols; x++)
            {
                decimal sum = 0;
                for (int y = 0; y < m.Rows; y++)
                {
                    decimal val;
                    if (TypeMarshal.TryAsNumber(m[x, y], out val))
                        sum += val;
                }
                result[x, m.Rows] = sum;
            }
            return result;
        }

        /// <summary>
        /// The first row whose item in column col equals value, or -1.
        /// </summary>
        public static int FindRow(Matrix m, int col, object value)
        {
            for (int y = 0; y < m.Rows; y++)
            {
                if (IsEqual(m[col, y], value))
                    return y;
            }
            return -1;
        }

        public static Matrix RemoveColumn(Matrix m, int col)
        {
            var result = new Matrix(m.Cols - 1, m.Rows);
            result.ForeachXY(delegate(int x, int y)
            {
                result[x, y] = m[x < col ? x : x + 1, y];
            });
            return result;
        }

        private static bool IsEqual(object a, object b)
        {
            return Equals(TypeMarshal.Normalize(a), TypeMarshal.Normalize(b));
        }
    }
}
