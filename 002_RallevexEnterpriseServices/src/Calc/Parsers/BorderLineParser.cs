/*
 * Reads the border section. Each value is split into line names and an optional style, both parsed
 * as enums, and added to the sheet as a BorderLine format.
 */
using System;
using Rallevex.Drawing;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.Calc.Parsers
{
    /// <summary>
    /// Border section: 'reference|lines' or 'reference|lines|style'. Lines are BorderLines names,
    /// joined by ',' ("Outer", "Top,Bottom", "Cross"); the style is a LineStyle name, Solid if left
    /// out.
    /// </summary>
    internal sealed class BorderLineParser : LineParser
    {
        public BorderLineParser(SheetParser parser)
            : base(parser)
        {
        }

        protected override void OnBlock(Rect block, string s)
        {
            string[] vs = Util.Split(s, '|', 2);
            try
            {
                // With no '|' in the value, the whole text names the lines and the style is Solid.
                Sheet.Formats.Add(new BorderLine(block, ParseLines(vs.Length > 0 ? vs[0] : s),
                    vs.Length == 2 ? ParseStyle(vs[1]) : LineStyle.Solid));
            }
            catch (RallevexLibException e)
            {
                // Parse errors are rethrown with the template line number appended.
                throw new RallevexLibException(e.Message + "行号：" + LineNo);
            }
        }

        protected override void OnPoint(Point p, string s)
        {
            OnBlock(new Rect(p.X, p.Y, 1, 1), s);
        }

        public static BorderLines ParseLines(string s)
        {
            return ParseEnum<BorderLines>(s, "'" + s + "'不是正确的边框设置。");
        }

        public static LineStyle ParseStyle(string s)
        {
            return ParseEnum<LineStyle>(s, "'" + s + "'不是正确的线型。");
        }

        private static T ParseEnum<T>(string s, string message)
        {
            try
            {
                // Case is ignored, and Enum.Parse reads a comma-separated list such as
                // 'Top,Bottom' as one combined value.
                return (T)Enum.Parse(typeof(T), s, true);
            }
            catch (ArgumentException)
            {
                // An unknown name is reported with the caller's message and no inner exception.
                throw new RallevexLibException(message);
            }
        }
    }
}
