/*
 * A spreadsheet of cells keyed by (column, row) point, plus formats and a startup script, filled
 * from a text template by SheetParser. Refresh clears every value and then updates each cell.
 * Formulas are evaluated through ExecuteExpr, which parses the expression, first updates every
 * cell it references while tracking a dependency stack, and turns failures into ErrorRec values.
 * Serialization stores only the template and, once the sheet has been refreshed or restored, the
 * values as "address|value" lines. These lines are read back through CellValueParser.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Rallevex.Drawing;
using Rallevex.EnterpriseServices.DBMaintains.ExcelWriters;
using Rallevex.EnterpriseServices.SimpleScript;
using Rallevex.EnterpriseServices.SimpleScript.Statements;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.Calc
{
    [Serializable]
    public sealed class Sheet : Runner, ISerializable
    {
        /// <summary>
        /// Set only by FromTemplate and the deserialization constructor; serialization requires it
        /// because the sheet is rebuilt by reparsing this text.
        /// </summary>
        private string mTemplate;
        /// <summary>
        /// Stays Nop unless a template's script section assigns a parsed statement.
        /// </summary>
        internal IStatement StartupScript = Stat.Nop();
        /// <summary>
        /// One entry per occupied point, including the invisible placeholders that cover the rest
        /// of a merged span.
        /// </summary>
        private readonly Dictionary<Point, Cell> mBuf = new Dictionary<Point, Cell>();
        private readonly List<Format> mFormats = new List<Format>();
        /// <summary>
        /// True after Refresh or RestoreValues; it decides whether values are serialized along with
        /// the template.
        /// </summary>
        internal bool mUpdated;

        public Sheet()
        {
        }

        /// <summary>
        /// A cell spanning several rows or columns also reserves every other point of its span with
        /// Cell.EmptyInvisible. For example, a cell at (1, 2) with ColSpan 2 and RowSpan 3 covers x
        /// 1..2 and y 2..4, which adds five placeholders. Any point already taken raises an error
        /// naming its address.
        /// </summary>
        public void Add(Point p, Cell c)
        {
            try
            {
                mBuf.Add(p, c);
            }
            catch (ArgumentException ex)
            {
                throw new RallevexLibException("单元格(" + Util.CellAddrToString(p) + ")重复定义", ex);
            }

            if (c.RowSpan != 1 || c.ColSpan != 1)
            {
                int colEnd = p.X + c.ColSpan, rowEnd = p.Y + c.RowSpan;
                for (int x = p.X; x < colEnd; x++)
                {
                    for (int y = p.Y; y < rowEnd; y++)
                    {
                        if (x != p.X || y != p.Y)
                        {
                            try
                            {
                                mBuf.Add(new Point(x, y), Cell.EmptyInvisible);
                            }
                            catch (ArgumentException ex)
                            {
                                throw new RallevexLibException("单元格(" + Util.CellAddrToString(new Point(x, y)) + ")重复定义", ex);
                            }
                        }
                    }
                }
            }
        }

        public Cell this[int idx1, int idx2]
        {
            get { return this[new Point(idx1, idx2)]; }
        }

        /// <summary>
        /// An unoccupied point reads as Cell.Empty, so callers never get null.
        /// </summary>
        public Cell this[Point index]
        {
            get
            {
                Cell result;
                if (mBuf.TryGetValue(index, out result))
                    return result;
                return Cell.Empty;
            }
        }

        /// <summary>
        /// Every value is cleared before any cell is updated, so no result from an earlier refresh
        /// is seen. Each root update then gets a fresh stack seeded with its own point, which
        /// ExecuteExpr checks references against.
        /// </summary>
        public void Refresh()
        {
            foreach (var cell in mBuf.Values)
                cell.ResetValue();

            foreach (var kvp in mBuf)
            {
                var depStack = new Stack<Point>();
                depStack.Push(kvp.Key);
                kvp.Value.Update(this, depStack);
            }

            // The script can reach this sheet through the global "sheet" and runs only after every
            // cell has been updated.
            Global["sheet"] = this;
            StartupScript.Execute(this);
            mUpdated = true;
        }

        /// <summary>
        /// Only the first tokenized line of expr is parsed. Each referenced cell is updated with
        /// its point pushed on depStack for that time. For example, with A1 = B1 + 1 and B1 = A1
        /// both evaluated here, B1's reference finds A1 already on the stack and yields a
        /// circular-reference error instead of recursing.
        /// </summary>
        internal object ExecuteExpr(Stack<Point> depStack, string expr)
        {
            IExpression exp;
            try
            {
                // A parse failure is returned as an ErrorRec value rather than thrown, so one bad
                // formula does not stop a refresh.
                exp = new ExprParser(new Tokenizer(expr).Parse()[0]).Parse();
            }
            catch (SimpleScriptException ex)
            {
                return new ErrorRec(ErrorCodeToValue(ex.ErrorCode), ex.Message);
            }
            foreach (var idx in ResolveRefCells(exp))
            {
                if (depStack.Contains(idx))
                    return new ErrorRec(ErrorValue.Error, "公式不能循环引用");
                depStack.Push(idx);
                this[idx].Update(this, depStack);
                var ix = depStack.Pop();
                // The pop must return the point just pushed; the assertion checks that the nested
                // updates left the stack balanced.
                PCheck.Assert(idx.Equals(ix));
            }

            // Script errors keep their mapped error value. A TargetInvocationException reports its
            // inner exception's message, or an empty one if there is none. Any other exception
            // becomes a generic error.
            try
            {
                return exp.Compute(this);
            }
            catch (SimpleScriptException ex)
            {
                return new ErrorRec(ErrorCodeToValue(ex.ErrorCode), ex.Message);
            }
            catch (TargetInvocationException ex)
            {
                var inner = ex.InnerException;
                return new ErrorRec(ErrorValue.Error, inner == null ? String.Empty : inner.Message);
            }
            catch (Exception ex)
            {
                return new ErrorRec(ErrorValue.Error, ex.Message);
            }
        }

        /// <summary>
        /// Unlisted codes are reported through PCheck.UnknownEnumValue and, if that returns, map to
        /// InvalidNum.
        /// </summary>
        private static ErrorValue ErrorCodeToValue(ErrorCode errCode)
        {
            switch (errCode)
            {
                case ErrorCode.FuncNotExists:
                    return ErrorValue.InvalidName;
                case ErrorCode.DivideByZero:
                    return ErrorValue.DivByZero;
                case ErrorCode.ParseError:
                case ErrorCode.VarNotDefined:
                case ErrorCode.FunctionError:
                    return ErrorValue.Error;
                case ErrorCode.MisParameterCount:
                    return ErrorValue.InvalidNum;
                default:
                    PCheck.UnknownEnumValue(errCode);
                    return ErrorValue.InvalidNum;
            }
        }

        /// <summary>
        /// A single cell reference yields its point and returns at once. A range yields every point
        /// of its rectangle. An expression that enumerates sub-expressions adds their points
        /// recursively. Nothing is deduplicated, so a cell named twice is updated twice.
        /// </summary>
        private static IEnumerable<Point> ResolveRefCells(IExpression expr)
        {
            var cs = expr as CellRef;
            if (cs != null)
                return new[] { cs.Index };
            IEnumerable<Point> result;
            var mr = expr as MatrixRef;
            if (mr != null)
            {
                result = mr.Rect.GetPoints();
            }
            else
            {
                result = Enumerable.Empty<Point>();
            }
            var fs = expr as IEnumerable<IExpression>;
            if (fs != null)
            {
                foreach (var e in fs)
                {
                    result = result.Concat(ResolveRefCells(e));
                }
            }
            return result;
        }

        /// <summary>
        /// Largest column index plus one, counting placeholders: cells at columns 0 and 3 give 4,
        /// and an empty sheet still gives 1.
        /// </summary>
        public int Cols
        {
            get
            {
                int result = 0;
                foreach (var p in mBuf.Keys)
                    if (p.X > result)
                        result = p.X;
                return result + 1;
            }
        }

        public int Rows
        {
            get
            {
                int result = 0;
                foreach (var p in mBuf.Keys)
                    if (p.Y > result)
                        result = p.Y;
                return result + 1;
            }
        }

        public IList<Format> Formats
        {
            get { return mFormats; }
        }

        /// <summary>
        /// The template text is kept after a successful parse so that GetObjectData can serialize
        /// the sheet as that template.
        /// </summary>
        public static Sheet FromTemplate(string template)
        {
            Sheet sheet = new Sheet();
            new SheetParser(sheet).Parse(template);
            sheet.mTemplate = template;
            return sheet;
        }

        /// <summary>
        /// Writes one line per occupied point, placeholders included, and disposes the writer
        /// afterwards; a null value is written as an empty string by Convert.ToString.
        /// </summary>
        public void SaveValues(TextWriter writer)
        {
            using (writer)
            {
                foreach (var kvp in mBuf)
                {
                    writer.Write(Util.CellAddrToString(kvp.Key));
                    writer.Write('|');
                    // In the invariant forms that PrimitiveParser reads back.
                    object value = kvp.Value.Value;
                    writer.WriteLine(value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                        : Convert.ToString(value, CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// CellValueParser is made the current section handler, so every line is read as a stored
        /// cell value and not as template markup. The reader is disposed, and the sheet counts as
        /// updated without a Refresh.
        /// </summary>
        public void RestoreValues(TextReader reader)
        {
            var parser = new SheetParser(this);
            parser.Current = new CellValueParser(parser);
            using (reader)
            {
                parser.Parse(reader.ReadToEnd());
            }
            mUpdated = true;
        }

        /// <summary>
        /// Rebuilds cells and formats by reparsing the stored template. It then restores values
        /// only when the sheet had been updated, matching what GetObjectData wrote.
        /// </summary>
        private Sheet(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            mTemplate = info.GetString("Template");
            new SheetParser(this).Parse(mTemplate);
            mUpdated = info.GetBoolean("Updated");
            if (mUpdated)
                RestoreValues(new StringReader(info.GetString("Values")));
        }

        /// <summary>
        /// Throws for a sheet not built from a template; the "Values" entry is written only when
        /// mUpdated is set, because the constructor reads it only then.
        /// </summary>
        void ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            PCheck.IsNotNull(mTemplate, "只能对从模板创建的Sheet进行序列化");
            info.AddValue("Template", mTemplate);
            info.AddValue("Updated", mUpdated);
            if (mUpdated)
            {
                var sb = new System.Text.StringBuilder();
                SaveValues(new StringWriter(sb));
                info.AddValue("Values", sb.ToString());
            }
        }

        /// <summary>
        /// A point reporting Merged is replaced by a new cell that holds the value and is marked
        /// merged again. A Blank point goes through Add, with its span and duplicate handling. Any
        /// other cell has its value set in place.
        /// </summary>
        public void SetValue(Point index, object value)
        {
            var ce = this[index];
            if (ce.Merged)
            {
                var ne = new Cell(value);
                ne.SetMerged();
                mBuf[index] = ne;
            }
            else if (ce.Blank)
            {
                Add(index, new Cell(value));
            }
            else
            {
                this[index].SetValue(value);
            }
        }

        /// <summary>
        /// Writes each occupied point's value with the row (Y) before the column (X), and closes
        /// the writer before the using block disposes it.
        /// </summary>
        public void SaveAsExcel(Stream stream)
        {
            using (ExcelWriter writer = new ExcelWriter(stream))
            {
                foreach (var kvp in mBuf)
                {
                    writer.WriteValue(kvp.Key.Y, kvp.Key.X, kvp.Value.Value);
                }
                writer.Close();
            }
        }
    }
}
