using Rallevex.Drawing;

namespace Rallevex.EnterpriseServices.Calc
{
    /// <summary>
    /// Format entry that gives a column width to a block of cells.
    /// </summary>
    public class ColWidth : RowHeightColWidthBase
    {
        public ColWidth(Rect block, Unit val)
            : base(FormatType.ColWidth, block, val)
        {
        }
    }
}
