/*
 * Checks CsvWriter by writing rows to an in-memory string. Most tests then parse that string back
 * with the VisualBasic TextFieldParser, so every cell must survive the round trip. Write and Read
 * are the two halves of that round trip, and the exact-text assertions also fix the quoting, the
 * line endings and the date format.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Microsoft.VisualBasic.FileIO;
using Rallevex.EnterpriseServices.DBMaintains;
using Xunit;

namespace Rallevex.Tests.Maintenance
{
    public class CsvWriterTests
    {
        /// <summary>
        /// Writes each array as one row. The text is read only after the using block has disposed
        /// the writer.
        /// </summary>
        private static string Write(params object[][] rows)
        {
            StringWriter text = new StringWriter();
            using (CsvWriter writer = new CsvWriter(text))
            {
                foreach (object[] row in rows)
                {
                    writer.WriteRow(row);
                }
            }
            return text.ToString();
        }

        private static List<string[]> Read(string csv)
        {
            List<string[]> rows = new List<string[]>();
            using (TextFieldParser parser = new TextFieldParser(new StringReader(csv)))
            {
                parser.SetDelimiters(",");
                parser.HasFieldsEnclosedInQuotes = true;
                // Trimming stays off so that a leading space, as in " pad", reads back unchanged.
                parser.TrimWhiteSpace = false;
                while (!parser.EndOfData)
                {
                    rows.Add(parser.ReadFields());
                }
            }
            return rows;
        }

        [Fact]
        public void DataTableRowsReadBackAsTheSameCells()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Qty", typeof(int));
            table.Columns.Add("Price", typeof(decimal));
            // The comma inside "Tea, green" forces quoting. The DBNull price in the second row
            // must read back as an empty cell.
            table.Rows.Add("Tea, green", 3, 1.5m);
            table.Rows.Add("plain", 4, DBNull.Value);

            StringWriter text = new StringWriter();
            using (CsvWriter writer = new CsvWriter(text))
            {
                foreach (DataRow row in table.Rows)
                {
                    writer.WriteRow(row.ItemArray);
                }
            }

            List<string[]> cells = Read(text.ToString());
            Assert.Equal(2, cells.Count);
            Assert.Equal(new[] { "Tea, green", "3", "1.5" }, cells[0]);
            Assert.Equal(new[] { "plain", "4", "" }, cells[1]);
        }

        [Theory]
        [InlineData("a,b", "\"a,b\"")]
        [InlineData("say \"hi\"", "\"say \"\"hi\"\"\"")]
        [InlineData("two\r\nlines", "\"two\r\nlines\"")]
        [InlineData(" pad", "\" pad\"")]
        [InlineData("plain", "plain")]
        public void ValuesThatWouldBreakTheRowAreQuoted(string value, string written)
        {
            // The char 'x' is written as its text, and every row ends with Environment.NewLine. A
            // quote inside a value is doubled and the value is wrapped in quotes, so say "hi" is
            // written as "say ""hi""".
            string csv = Write(new object[] { value, 'x' });

            Assert.Equal(written + ",x" + Environment.NewLine, csv);
            Assert.Equal(new[] { value, "x" }, Read(csv)[0]);
        }

        [Fact]
        public void DatesAreWrittenWithoutTheTimeAtMidnight()
        {
            // A midnight DateTime is written as the date only, and any other DateTime with the
            // time to the second. Null becomes an empty cell, so the row ends in a comma.
            string csv = Write(new object[] { new DateTime(2024, 3, 5), new DateTime(2024, 3, 5, 7, 8, 9), null });

            Assert.Equal("2024-03-05,2024-03-05 07:08:09," + Environment.NewLine, csv);
        }
    }
}
