/*
 * Shared reader for the row-height and column-width sections. Each value is parsed as a Unit, and
 * the subclass wraps it with the block in its own format, which is added to the sheet's formats.
 */
using Rallevex.Drawing;

namespace Rallevex.EnterpriseServices.Calc
{
    /// <summary>
    /// Reads 'reference|length' lines (Unit.Parse: "20", "15pt", "1.5cm"); the subclass builds
    /// the format.
    /// </summary>
    internal abstract class RowHeightColWidthParser : LineParser
    {
        protected RowHeightColWidthParser(SheetParser parser)
            : base(parser)
        {
        }

        protected abstract Format CreateFormat(Rect block, Unit len);

        protected override void OnBlock(Rect block, string s)
        {
            Sheet.Formats.Add(CreateFormat(block, Unit.Parse(s)));
        }

        protected override void OnPoint(Point p, string s)
        {
            OnBlock(new Rect(p.X, p.Y, 1, 1), s);
        }
    }
}
