using Rallevex.Drawing;

namespace Rallevex.EnterpriseServices.Calc.Parsers
{
    /// <summary>
    /// Column-width section parser; the shared base reads the lines.
    /// </summary>
    internal sealed class ColWidthParser : RowHeightColWidthParser
    {
        public ColWidthParser(SheetParser parser)
            : base(parser)
        {
        }

        protected override Format CreateFormat(Rect block, Unit len)
        {
            return new ColWidth(block, len);
        }
    }
}
