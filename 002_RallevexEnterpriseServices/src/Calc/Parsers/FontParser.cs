/*
 * Reads font lines: the value splits at a ',' into a name and a size, both trimmed, and becomes a
 * Font format for a block or a single point.
 */
using System.Globalization;
using Rallevex.Drawing;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.Calc.Parsers
{
    /// <summary>
    /// Font section: 'reference|name,size', e.g. "a1:d1|宋体,12".
    /// </summary>
    internal sealed class FontParser : LineParser
    {
        public FontParser(SheetParser parser)
            : base(parser)
        {
        }

        protected override void OnBlock(Rect block, string s)
        {
            string[] vs = Util.Split(s, ',', 2);
            decimal size;
            // The size must be an invariant decimal with at most a decimal point, e.g. '10.5'. A
            // sign or a missing ',' fails with the line number.
            if (vs.Length != 2 || !decimal.TryParse(vs[1].Trim(), NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo, out size))
                throw new RallevexLibException("'" + s + "'不是正确的字体设置。行号：" + LineNo);
            Sheet.Formats.Add(new Font(block, vs[0].Trim(), size));
        }

        protected override void OnPoint(Point p, string s)
        {
            OnBlock(new Rect(p.X, p.Y, 1, 1), s);
        }
    }
}
