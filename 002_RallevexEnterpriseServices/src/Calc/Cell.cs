using System.Collections.Generic;
using Rallevex.Drawing;

namespace Rallevex.EnterpriseServices.Calc
{
    /// <summary>
    /// One cell of a sheet: a value, or a formula (the text after '=') whose value Update computes.
    /// A cell may span several columns and rows; the other points of its span hold the shared
    /// EmptyInvisible placeholder, which counts as merged.
    /// </summary>
    public sealed class Cell
    {
        /// <summary>
        /// What an undefined point reads as.
        /// </summary>
        public static readonly Cell Empty = new Cell(null, null, 1, 1, false, true);

        public static readonly Cell EmptyInvisible = new Cell(null, null, 1, 1, true, false);

        private readonly string mFormula;
        private readonly int mColSpan;
        private readonly int mRowSpan;
        private readonly bool mBlank;
        private bool mMerged;
        private bool mUpdated;
        private object mValue;

        public Cell(object value)
            : this(value, null, 1, 1, false, false)
        {
        }

        internal Cell(object value, string formula, int colSpan, int rowSpan)
            : this(value, formula, colSpan, rowSpan, false, false)
        {
        }

        private Cell(object value, string formula, int colSpan, int rowSpan, bool merged, bool blank)
        {
            mValue = value;
            mFormula = formula;
            mColSpan = colSpan;
            mRowSpan = rowSpan;
            mMerged = merged;
            mBlank = blank;
        }

        public int ColSpan
        {
            get { return mColSpan; }
        }

        public int RowSpan
        {
            get { return mRowSpan; }
        }

        /// <summary>
        /// True for a point covered by another cell's span.
        /// </summary>
        public bool Merged
        {
            get { return mMerged; }
        }

        public bool Blank
        {
            get { return mBlank; }
        }

        public object Value
        {
            get { return mValue; }
        }

        public void SetMerged()
        {
            mMerged = true;
        }

        /// <summary>
        /// A value set on a formula cell stands until the next Refresh.
        /// </summary>
        public void SetValue(object value)
        {
            mValue = value;
            mUpdated = true;
        }

        /// <summary>
        /// Forgets a formula's value; a plain value stays.
        /// </summary>
        public void ResetValue()
        {
            if (mFormula != null)
            {
                mValue = null;
                mUpdated = false;
            }
        }

        /// <summary>
        /// Computes a formula once per Refresh; depStack holds the cells being computed.
        /// </summary>
        internal void Update(Sheet sheet, Stack<Point> depStack)
        {
            if (mFormula != null && !mUpdated)
            {
                mValue = sheet.ExecuteExpr(depStack, mFormula);
                mUpdated = true;
            }
        }
    }
}
