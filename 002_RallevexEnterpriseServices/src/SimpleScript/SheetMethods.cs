using Rallevex.Drawing;
using Rallevex.EnterpriseServices.Calc;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// Methods of a sheet in its program section: sheet.set("c1", 5), sheet.setAlign("a1:d1", "居中")...
    /// A reference is a text, a cell ("a1") or a block ("a1:c3"); the format values are written as
    /// in the template's sections.
    /// </summary>
    internal static class SheetMethods
    {
        /// <summary>
        /// The value of a cell, or the values of a block as a Matrix.
        /// </summary>
        public static object Get([ThisArg]Sheet self, string cellRef)
        {
            Rect block = ParseRef(cellRef);
            if (cellRef.IndexOf(':') == -1)
                return self[block.X, block.Y].Value;
            return MatrixRef.Read(self, block);
        }

        /// <summary>
        /// Every cell of the reference gets the value.
        /// </summary>
        public static void Set([ThisArg]Sheet self, string cellRef, object value)
        {
            foreach (Point p in ParseRef(cellRef).GetPoints())
                self.SetValue(p, value);
        }

        /// <summary>
        /// Puts the matrix's items into the sheet, its [0, 0] at the reference's left-top cell.
        /// </summary>
        public static void Fill([ThisArg]Sheet self, string cellRef, Matrix m)
        {
            Rect block = ParseRef(cellRef);
            m.ForeachXY(delegate(int x, int y)
            {
                self.SetValue(new Point(block.X + x, block.Y + y), m[x, y]);
            });
        }

        public static void SetBorderLine([ThisArg]Sheet self, string cellRef, string lines, string style)
        {
            self.Formats.Add(new BorderLine(ParseRef(cellRef), Calc.Parsers.BorderLineParser.ParseLines(lines),
                Calc.Parsers.BorderLineParser.ParseStyle(style)));
        }

        public static void SetAlign([ThisArg]Sheet self, string cellRef, string style)
        {
            self.Formats.Add(new Align(ParseRef(cellRef), AlignParser.doParseStyle(style)));
        }

        public static void SetFont([ThisArg]Sheet self, string cellRef, string name, decimal size)
        {
            self.Formats.Add(new Font(ParseRef(cellRef), name, size));
        }

        public static void SetRowHeight([ThisArg]Sheet self, string cellRef, string height)
        {
            self.Formats.Add(new RowHeight(ParseRef(cellRef), Unit.Parse(height)));
        }

        public static void SetColWidth([ThisArg]Sheet self, string cellRef, string width)
        {
            self.Formats.Add(new ColWidth(ParseRef(cellRef), Unit.Parse(width)));
        }

        public static void SetDisplayFormat([ThisArg]Sheet self, string cellRef, string format)
        {
            self.Formats.Add(new DisplayFormat(ParseRef(cellRef), format));
        }

        private static Rect ParseRef(string s)
        {
            string[] vs = s.Split(':');
            int x1, y1, x2, y2;
            if (vs.Length == 1 && Calc.Tokenizer.AsCellRef(vs[0], out x1, out y1, 0))
                return new Rect(x1, y1, 1, 1);
            if (vs.Length == 2 && Calc.Tokenizer.AsCellRef(vs[0], out x1, out y1, 0)
                && Calc.Tokenizer.AsCellRef(vs[1], out x2, out y2, 0))
                return Rect.IncludingRightBottom(x1, y1, x2, y2);
            throw new ExecutionException(ErrorCode.InvalidCellrefParameter, "'" + s + "'不是正确的单元格引用。");
        }
    }
}
