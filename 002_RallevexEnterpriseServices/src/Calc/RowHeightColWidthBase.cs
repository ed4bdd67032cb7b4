using Rallevex.Drawing;

namespace Rallevex.EnterpriseServices.Calc
{
    /// <summary>
    /// Format entry that gives a length (row height or column width) to a block of cells.
    /// </summary>
    public abstract class RowHeightColWidthBase : Format
    {
        private readonly Unit mValue;

        protected RowHeightColWidthBase(FormatType type, Rect block, Unit val)
            : base(type, block)
        {
            mValue = val;
        }

        public Unit Value
        {
            get { return mValue; }
        }
    }
}
