using Rallevex.Drawing;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.Calc.Parsers
{
    /// <summary>
    /// Cell definitions, the first section of a template: 'reference|value'. A value that starts
    /// with '=' is a formula (the rest is the expression); any other value is read by
    /// PrimitiveParser. A block reference defines one cell at its left-top point that spans the
    /// block.
    /// </summary>
    internal sealed class CellDefParser : LineParser
    {
        public CellDefParser(SheetParser parser)
            : base(parser)
        {
        }

        protected override void OnBlock(Rect block, string s)
        {
            Sheet.Add(new Point(block.X, block.Y), CreateCell(s, block.Width, block.Height));
        }

        protected override void OnPoint(Point p, string s)
        {
            Sheet.Add(p, CreateCell(s, 1, 1));
        }

        private Cell CreateCell(string s, int colSpan, int rowSpan)
        {
            if (s.Length > 0 && s[0] == '=')
                return new Cell(null, s.Substring(1), colSpan, rowSpan);
            try
            {
                return new Cell(PrimitiveParser.Parse(s), null, colSpan, rowSpan);
            }
            catch (RallevexLibException e)
            {
                throw new RallevexLibException(e.Message + "行号：" + LineNo);
            }
        }
    }
}
