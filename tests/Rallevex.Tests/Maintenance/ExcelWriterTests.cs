/*
 * Checks the binary sheet ExcelWriter produces by splitting the stream back into records and
 * inspecting their opcodes and bytes. Write runs the given writes, disposes the writer and parses
 * each record as a two-byte opcode, a two-byte length and that many data bytes. Cells keeps only
 * the cell records, and Text decodes a text cell. The tests fix the record order and the font
 * indexes, and how a number picks an integer or a floating cell. They also fix how other values
 * become text and how long text is cut.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Rallevex.EnterpriseServices.DBMaintains.ExcelWriters;
using Xunit;

namespace Rallevex.Tests.Maintenance
{
    public class ExcelWriterTests
    {
        /// <summary>
        /// One parsed record. Row, Col and Font read cell fields, so they only make sense on cell
        /// records.
        /// </summary>
        private sealed class Record
        {
            public int OpCode;
            public byte[] Data;

            public int Row { get { return BitConverter.ToUInt16(Data, 0); } }
            public int Col { get { return BitConverter.ToUInt16(Data, 2); } }
            /// <summary>
            /// The font index is the top two bits of data byte 5, which gives 0 to 3.
            /// </summary>
            public int Font { get { return Data[5] >> 6; } }
        }

        private static List<Record> Write(Action<ExcelWriter> cells)
        {
            MemoryStream stream = new MemoryStream();
            using (ExcelWriter writer = new ExcelWriter(stream))
            {
                cells(writer);
            }
            byte[] bytes = stream.ToArray();
            List<Record> records = new List<Record>();
            // Each step reads the length at pos + 2, then skips the 4-byte header and the data.
            // The assert catches a length that runs past the end of the stream.
            for (int pos = 0; pos < bytes.Length;)
            {
                int length = BitConverter.ToUInt16(bytes, pos + 2);
                records.Add(new Record { OpCode = BitConverter.ToUInt16(bytes, pos), Data = bytes.Skip(pos + 4).Take(length).ToArray() });
                pos += 4 + length;
                Assert.True(pos <= bytes.Length);
            }
            return records;
        }

        /// <summary>
        /// Data byte 7 of a text cell holds the text length, which must equal the bytes left after
        /// the first 8. The text is decoded as GBK.
        /// </summary>
        private static string Text(Record label)
        {
            Assert.Equal(label.Data.Length - 8, label.Data[7]);
            return Encoding.GetEncoding("gbk").GetString(label.Data, 8, label.Data[7]);
        }

        /// <summary>
        /// Opcodes 2, 3 and 4 are the cell records: integer, floating and text cells, as the tests
        /// below show.
        /// </summary>
        private static List<Record> Cells(List<Record> records)
        {
            return records.Where(r => r.OpCode >= 2 && r.OpCode <= 4).ToList();
        }

        [Fact]
        public void SheetHoldsTheCellsAndFontsGiven()
        {
            List<Record> records = Write(w =>
            {
                w.WriteValueBold(0, 0, "Name");
                w.WriteValueBold(0, 1, "Qty");
                w.WriteValue(1, 0, "Tea");
                w.WriteValue(1, 1, 3);
                w.WriteValue(2, 1, 1.5m);
            });

            // One record per written cell, in write order, comes between the leading records and
            // the closing one. The two 0x31 records come before the cells, and the second one
            // names Arial.
            Assert.Equal(new[] { 0x09, 0x42, 0x31, 0x31, 0x04, 0x04, 0x04, 0x02, 0x03, 0x0A }, records.Select(r => r.OpCode));
            Assert.Equal(new byte[] { 0x00, 0x04, 0x10, 0x00 }, records[0].Data);
            Assert.Equal(936, BitConverter.ToUInt16(records[1].Data, 0));
            Assert.Equal(0, BitConverter.ToUInt16(records[2].Data, 2));
            Assert.Equal(1, BitConverter.ToUInt16(records[3].Data, 2));
            Assert.Equal("Arial", Encoding.ASCII.GetString(records[3].Data, 5, records[3].Data[4]));
            Assert.Equal(new[] { "Name", "Qty", "Tea" }, records.Where(r => r.OpCode == 4).Select(Text));
            // The bold writes use font index 1 and the plain writes use index 0.
            Assert.Equal(new[] { 1, 1, 0, 0, 0 }, Cells(records).Select(r => r.Font));
            Assert.Equal(new[] { 0, 0, 1, 1, 2 }, Cells(records).Select(r => r.Row));
            Assert.Equal(new[] { 0, 1, 0, 1, 1 }, Cells(records).Select(r => r.Col));
            // The integer cell holds 3 as a ushort at data offset 7, and the decimal 1.5m becomes
            // a double at the same offset.
            Assert.Equal(3, BitConverter.ToUInt16(records[7].Data, 7));
            Assert.Equal(1.5, BitConverter.ToDouble(records[8].Data, 7));
        }

        [Fact]
        public void OnlyWholeNumbersThatFitSixteenBitsAreIntegerCells()
        {
            List<Record> cells = Cells(Write(w =>
            {
                // 65535 fits in 16 bits and 2.0 is whole, so both become integer cells. 65536 is
                // too large and -1 is negative, so both become floating cells.
                w.WriteValue(0, 0, 65535L);
                w.WriteValue(0, 1, 65536);
                w.WriteValue(0, 2, -1);
                w.WriteValue(0, 3, 2.0);
            }));

            Assert.Equal(new[] { 0x02, 0x03, 0x03, 0x02 }, cells.Select(r => r.OpCode));
            Assert.Equal(65536.0, BitConverter.ToDouble(cells[1].Data, 7));
            Assert.Equal(-1.0, BitConverter.ToDouble(cells[2].Data, 7));
        }

        [Fact]
        public void DatesAndOtherValuesBecomeTextAndNullsNoCell()
        {
            List<Record> cells = Cells(Write(w =>
            {
                // Dates become text: the date alone at midnight, otherwise the date with the time.
                w.WriteValue(0, 0, new DateTime(2024, 3, 5));
                w.WriteValue(0, 1, new DateTime(2024, 3, 5, 7, 8, 9));
                // Null and DBNull.Value produce no cell, so six writes give four cells. The value
                // true becomes the text "True".
                w.WriteValue(0, 2, null);
                w.WriteValue(0, 3, DBNull.Value);
                w.WriteValue(0, 4, "合计");
                w.WriteValue(0, 5, true);
            }));

            Assert.Equal(new[] { "2024-03-05", "2024-03-05 07:08:09", "合计", "True" }, cells.Select(Text));
        }

        [Fact]
        public void LongTextIsCutToTheOneByteLength()
        {
            // 300 characters come back as the first 247.
            List<Record> cells = Cells(Write(w => w.WriteValue(0, 0, new string('x', 300))));

            Assert.Equal(new string('x', 247), Text(cells.Single()));
        }
    }
}
