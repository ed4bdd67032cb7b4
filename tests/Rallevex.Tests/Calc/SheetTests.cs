/*
 * Drives Sheet through templates of "ref|content" lines. Compute joins the lines with newlines and
 * calls Refresh once. Value reads a cell through the indexer, whose first index is the zero-based
 * column and whose second is the zero-based row, so b2 is (1, 1). Tests of template errors and
 * formats call FromTemplate alone, and numbers come back as decimal.
 */
using System.IO;
using System.Linq;
using System.Text;
using Rallevex.Drawing;
using Rallevex.EnterpriseServices.Calc;
using Rallevex.EnterpriseServices.SimpleScript;
using Rallevex.Utils;
using Xunit;

namespace Rallevex.Tests.Calc
{
    public class SheetTests
    {
        private static Sheet Compute(params string[] lines)
        {
            Sheet sheet = Sheet.FromTemplate(string.Join("\n", lines));
            sheet.Refresh();
            return sheet;
        }

        private static object Value(Sheet sheet, int x, int y)
        {
            return sheet[x, y].Value;
        }

        [Fact]
        public void FromTemplateAndRefresh()
        {
            // Lines starting with # and blank lines are skipped. c1 is 10 + 32 = 42, and d1 sums
            // a1:c1 as 10 + 32 + 42 = 84.
            Sheet s = Compute("# a comment", "a1|10", "  ", "b1|32", "c1|=a1+b1", "d1|=SUM(a1:c1)", "a2|Total", "b2|2020-01-05");
            Assert.Equal(10m, Value(s, 0, 0));
            Assert.Equal(42m, Value(s, 2, 0));
            Assert.Equal(84m, Value(s, 3, 0));
            Assert.Equal("Total", Value(s, 0, 1));
            Assert.Equal(new System.DateTime(2020, 1, 5), Value(s, 1, 1));
            // Cols and Rows reach to the defined cells, d1 and row 2, and an undefined cell such
            // as (9, 9) reads as Blank.
            Assert.Equal(4, s.Cols);
            Assert.Equal(2, s.Rows);
            Assert.True(s[9, 9].Blank);
        }

        [Fact]
        public void BlockDefinitionIsMergedCell()
        {
            Sheet s = Compute("a1:c2|Title", "a3|=a1");
            // a1:c2 becomes one cell three columns wide and two rows high, and each cell it
            // covers, such as c2 at (2, 1), reports Merged.
            Assert.Equal(3, s[0, 0].ColSpan);
            Assert.Equal(2, s[0, 0].RowSpan);
            Assert.True(s[2, 1].Merged);
            Assert.Equal("Title", Value(s, 0, 2));
            // Defining b1 inside the a1:b1 block is a template error naming b1.
            var ex = Assert.Throws<RallevexLibException>(() => Sheet.FromTemplate("a1:b1|x\nb1|y"));
            Assert.Contains("b1", ex.Message);
        }

        [Fact]
        public void FormatSections()
        {
            Sheet s = Sheet.FromTemplate(string.Join("\n",
                "a1|1",
                "[边框]", "a1:d3|Outer", "a1|Top,Bottom|Dash",
                "[对齐]", "a1:d1|居中",
                "[行高]", "a1|20pt",
                "[列宽]", "b1:b3|1.5cm",
                "[显示格式]", "a1:a3|0.00",
                "[字体]", "a1:d1|宋体,12"));
            // Formats keeps one entry per format line in template order. The a1:d3 border spans 4
            // by 3 and takes Solid when no style is given.
            var border = (BorderLine)s.Formats[0];
            Assert.Equal(BorderLines.Outer, border.Lines);
            Assert.Equal(LineStyle.Solid, border.Style);
            Assert.Equal(new[] { 4, 3 }, new[] { border.Block.Width, border.Block.Height });
            var border2 = (BorderLine)s.Formats[1];
            Assert.Equal(BorderLines.Top | BorderLines.Bottom, border2.Lines);
            Assert.Equal(LineStyle.Dash, border2.Style);
            Assert.Equal(AlignStyles.MiddleMiddle, ((Align)s.Formats[2]).Styles);
            // A length keeps its number and unit apart: 20pt gives 20 with Point, and 1.5cm gives
            // 1.5 with Centimeter.
            var height = (RowHeight)s.Formats[3];
            Assert.Equal(FormatType.RowHeight, height.Type);
            Assert.Equal(20m, height.Value.Value);
            Assert.Equal(UnitType.Point, height.Value.Type);
            var width = (ColWidth)s.Formats[4];
            Assert.Equal(1, width.Block.X);
            Assert.Equal(1.5m, width.Value.Value);
            Assert.Equal(UnitType.Centimeter, width.Value.Type);
            Assert.Equal("0.00", ((DisplayFormat)s.Formats[5]).Format);
            var font = (Rallevex.EnterpriseServices.Calc.Font)s.Formats[6];
            Assert.Equal("宋体", font.Name);
            Assert.Equal(12m, font.Size);
        }

        [Theory]
        [InlineData("[未知]", "不认识的节")]
        [InlineData("[对齐]\na1|中间", "不是正确的对齐设置")]
        [InlineData("[边框]\na1|Round", "不是正确的边框设置")]
        [InlineData("[行高]\na1|high", "不是正确的长度")]
        [InlineData("1a|2", "单元格引用格式错误")]
        public void TemplateErrors(string template, string message)
        {
            // The valid a1|1 line in front means the error comes from the line under test, and the
            // message is matched by substring.
            var ex = Assert.Throws<RallevexLibException>(() => Sheet.FromTemplate("a1|1\n" + template));
            Assert.Contains(message, ex.Message);
        }

        [Fact]
        public void ScriptSectionRunsAfterCells()
        {
            // b1 is 2 * 10 = 20, so the script sets total to 21, writes it to c1, and setAlign
            // adds the only format.
            Sheet s = Compute("a1|2", "b1|=a1*10", "[程序]",
                "total = sheet.get(\"b1\") + 1",
                "sheet.set(\"c1\", total)",
                "sheet.setAlign(\"a1:c1\", \"右下\")");
            Assert.Equal(21m, s.Global["total"]);
            Assert.Equal(21m, Value(s, 2, 0));
            Assert.Equal(AlignStyles.RightBottom, ((Align)s.Formats.Single()).Styles);
        }

        [Fact]
        public void SheetAndMatrixMethods()
        {
            Sheet s = Compute("a1|x", "b1|1", "a2|y", "b2|2", "a3|x", "b3|3", "[程序]",
                "m = sheet.get(\"a1:b3\")",
                "sheet.fill(\"d1\", Matrix.appendSum(Matrix.select(m, 0, \"x\")))",
                "sheet.fill(\"g1\", Matrix.rotate(Matrix.removeColumn(m, 0)))",
                "row = Matrix.findRow(m, 0, \"y\")",
                "total = Matrix.sum(m)",
                "sheet.fill(\"a5\", Matrix.insertColumn(Matrix.appendColumn(m, [7]), 0, [8, 9]))");
            // select: rows x/1 and x/3; appendSum adds the column totals (text counts 0).
            Assert.Equal(new object[] { "x", 1m, "x", 3m, 0m, 4m },
                new[] { Value(s, 3, 0), Value(s, 4, 0), Value(s, 3, 1), Value(s, 4, 1), Value(s, 3, 2), Value(s, 4, 2) });
            // m is a1:b3, with rows x/1, y/2 and x/3. Dropping column 0 and rotating puts 1, 2, 3
            // across from g1.
            Assert.Equal(new object[] { 1m, 2m, 3m }, new[] { Value(s, 6, 0), Value(s, 7, 0), Value(s, 8, 0) });
            // findRow gives the zero-based index of the y row, and sum adds only the numbers, 1 +
            // 2 + 3 = 6.
            Assert.Equal(1m, s.Global["row"]);
            Assert.Equal(6m, s.Global["total"]);
            // appendColumn puts 7 only in the first row. insertColumn adds 8 and 9 in front, so
            // row 5 reads 8, x, 1, 7, and d6 stays null.
            Assert.Equal(new object[] { 8m, "x", 1m, 7m, 9m, null }, new[] { Value(s, 0, 4), Value(s, 1, 4), Value(s, 2, 4), Value(s, 3, 4), Value(s, 0, 5), Value(s, 3, 5) });
        }

        [Fact]
        public void SaveAndRestoreValues()
        {
            string template = "a1|10\nb1|=a1/0\nc1|=a1*2\nd1|text";
            Sheet s = Sheet.FromTemplate(template);
            s.Refresh();
            var sw = new StringWriter();
            s.SaveValues(sw);
            string saved = sw.ToString();
            // Each line holds a computed value, so c1 saves 20 rather than its formula, and b1
            // saves its error text.
            Assert.Equal(new[] { "a1|10", "b1|#DivByZero!", "c1|20", "d1|text" },
                saved.Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries));

            // A fresh sheet gets the saved values back without Refresh, and b1 becomes an ErrorRec
            // again.
            Sheet restored = Sheet.FromTemplate(template);
            restored.RestoreValues(new StringReader(saved));
            Assert.Equal(20m, Value(restored, 2, 0));
            Assert.Equal(ErrorValue.DivByZero, ((ErrorRec)Value(restored, 1, 0)).Value);
            Assert.Equal("text", Value(restored, 3, 0));
        }

        [Fact]
        public void SaveAsExcel()
        {
            Sheet s = Compute("a1|Total", "b1|=2*21");
            var ms = new MemoryStream();
            s.SaveAsExcel(ms);
            byte[] bytes = ms.ToArray();
            // Only the first two bytes, the last four bytes and the presence of the label as
            // single-byte text are checked.
            Assert.Equal(new byte[] { 0x09, 0x00 }, bytes.Take(2).ToArray());
            Assert.Equal(new byte[] { 0x0A, 0x00, 0x00, 0x00 }, bytes.Skip(bytes.Length - 4).ToArray());
            Assert.Contains("Total", Encoding.ASCII.GetString(bytes));
        }

        [Fact]
        public void CellReferences()
        {
            Sheet s = Compute("a1|3", "aa10|4", "b2|=a1*aa10+z9", "c2|=A1+1", "d2|=LEN(a2)");
            // aa10 is (26, 9). b2 is 3 * 4 = 12, to which the undefined z9 adds nothing, and
            // upper-case A1 gives c2 = 4.
            Assert.Equal(12m, Value(s, 1, 1));
            Assert.Equal(4m, Value(s, 2, 1));
            Assert.Equal(4m, Value(s, 26, 9));
            // An undefined cell reads as nil, which LEN cannot take.
            Assert.IsType<ErrorRec>(Value(s, 3, 1));
        }

        [Fact]
        public void RangeReferences()
        {
            Sheet s = Compute("a1|1", "b1|5", "a2|text", "b2|3",
                "c1|=SUM(a1:b2)", "c2|=MAX(a1:b2)", "c3|=AVERAGE(a1:b2)", "c4|=MIN(b1:b2) + SUM(a3:b9)");
            // Ranges skip text: SUM is 9, MAX is 5, AVERAGE is 9 / 3 = 3, and c4 is MIN 3 plus 0
            // from the empty a3:b9.
            Assert.Equal(9m, Value(s, 2, 0));
            Assert.Equal(5m, Value(s, 2, 1));
            Assert.Equal(3m, Value(s, 2, 2));
            Assert.Equal(3m, Value(s, 2, 3));
        }

        [Fact]
        public void DependencyOrder()
        {
            // Each formula refers to cells defined after it, directly and through a range.
            Sheet s = Compute("a1|=b1+1", "b1|=SUM(c1:c2)", "c1|=d1*2", "c2|=d1", "d1|5");
            // d1 = 5 gives c1 = 10 and c2 = 5, so b1 = 15 and a1 = 16.
            Assert.Equal(16m, Value(s, 0, 0));
            Assert.Equal(15m, Value(s, 1, 0));

            // Refresh computes again from the current values.
            s.SetValue(new Point(3, 0), 1m);
            s.Refresh();
            Assert.Equal(4m, Value(s, 0, 0));
        }

        [Theory]
        [InlineData("a1|=b1\nb1|=a1", 0)]
        [InlineData("a1|=a1+1", 0)]
        // The cell that closes the cycle gets the error; SUM skips it as a non-number.
        [InlineData("a1|=SUM(a2:b3)\nb3|=c1\nc1|=a1", 2)]
        public void CycleIsError(string template, int x)
        {
            Sheet s = Sheet.FromTemplate(template);
            s.Refresh();
            // x is the column in row 1 expected to hold the error.
            var error = Assert.IsType<ErrorRec>(Value(s, x, 0));
            Assert.Equal(ErrorValue.Error, error.Value);
            Assert.Equal("公式不能循环引用", error.Message);
        }

        [Theory]
        [InlineData("=1/0", "DivByZero")]
        [InlineData("=NOSUCH(1)", "InvalidName")]
        [InlineData("=1 +", "Error")]
        [InlineData("=a1:", "Error")]
        [InlineData("=1)", "Error")]
        [InlineData("=FORMAT(\"{0}\", 1)", "Error")]
        [InlineData("=ROUND(1)", "InvalidNum")]
        public void FormulaErrorsAreValues(string formula, string expected)
        {
            Sheet s = Compute("b1|" + formula);
            // Bad syntax, unknown names, bad arguments and division by zero all become ErrorRec
            // values, whose ErrorValue name is compared as text.
            Assert.Equal(expected, Assert.IsType<ErrorRec>(Value(s, 1, 0)).Value.ToString());
        }
    }
}
