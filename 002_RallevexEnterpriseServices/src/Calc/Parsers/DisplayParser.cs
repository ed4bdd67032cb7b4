/*
 * Stores the text after '|' unchecked as the display format of a block or a single point; a point
 * becomes a 1×1 rect.
 */
using Rallevex.Drawing;

namespace Rallevex.EnterpriseServices.Calc.Parsers
{
    /// <summary>
    /// Display-format section: 'reference|format string'.
    /// </summary>
    internal sealed class DisplayParser : LineParser
    {
        public DisplayParser(SheetParser parser)
            : base(parser)
        {
        }

        protected override void OnBlock(Rect block, string s)
        {
            Sheet.Formats.Add(new DisplayFormat(block, s));
        }

        protected override void OnPoint(Point p, string s)
        {
            OnBlock(new Rect(p.X, p.Y, 1, 1), s);
        }
    }
}
