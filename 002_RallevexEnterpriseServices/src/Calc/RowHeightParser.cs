/*
 * Row-height records for a sheet template. RowHeightParser supplies only the factory that wraps a
 * cell block and a length in a RowHeight format tagged FormatType.RowHeight.
 */
using Rallevex.Drawing;

namespace Rallevex.EnterpriseServices.Calc
{
    public class RowHeight : RowHeightColWidthBase
    {
        public RowHeight(Rect block, Unit val)
            : base(FormatType.RowHeight, block, val)
        {
        }
    }

    internal sealed class RowHeightParser : RowHeightColWidthParser
    {
        public RowHeightParser(SheetParser parser)
            : base(parser)
        {
        }

        protected override Format CreateFormat(Rect block, Unit len)
        {
            return new RowHeight(block, len);
        }
    }
}
