using System;
using System.IO;

namespace Rallevex.EnterpriseServices.DBMaintains.ExcelWriters
{
    /// <summary>
    /// Writes one worksheet as a BIFF2 .xls file: BOF, the code page (GBK), a normal font (0) and a
    /// bold font (1), the cells, and EOF on Close. Disposing closes it, which also disposes the stream.
    /// </summary>
    public class ExcelWriter : IDisposable
    {
        private const short FontHeight = 200;
        private const string FontName = "Arial";

        private readonly BiffWriter mWriter;
        private bool mClosed;

        public ExcelWriter(Stream stream)
        {
            mWriter = new BiffWriter(stream);
            BegFileRecord.WorkSheet.Write(mWriter);
            new CodePageRecord().Write(mWriter);
            new FontRecord(FontHeight, FontFormatting.xlsNoFormat, FontName).Write(mWriter);
            new FontRecord(FontHeight, FontFormatting.xlsBold, FontName).Write(mWriter);
        }

        public void WriteValue(int row, int col, object value)
        {
            WriteValue(row, col, value, CellFont.xlsFont0);
        }

        public void WriteValueBold(int row, int col, object value)
        {
            WriteValue(row, col, value, CellFont.xlsFont1);
        }

        /// <summary>
        /// null and DBNull leave the cell empty; whole numbers 0..65535 become INTEGER cells,
        /// other numbers NUMBER cells, everything else text.
        /// </summary>
        private void WriteValue(int row, int col, object value, CellFont font)
        {
            if (value == null || value == DBNull.Value)
                return;

            BiffRecord record;
            ushort r = (ushort)row;
            ushort c = (ushort)col;
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    double number = Convert.ToDouble(value);
                    if (number >= 0 && number <= ushort.MaxValue && number == Math.Floor(number))
                        record = new IntegerRecord(r, c, (ushort)number, CellHiddenLocked.xlsNormal, font, CellAlignment.xlsGeneralAlign);
                    else
                        record = new NumberRecord(r, c, number, CellHiddenLocked.xlsNormal, font, CellAlignment.xlsGeneralAlign);
                    break;
                case TypeCode.DateTime:
                    DateTime date = (DateTime)value;
                    string text = date.ToString(date.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss");
                    record = new TextRecord(r, c, text, CellHiddenLocked.xlsNormal, font, CellAlignment.xlsGeneralAlign);
                    break;
                default:
                    record = new TextRecord(r, c, value.ToString(), CellHiddenLocked.xlsNormal, font, CellAlignment.xlsGeneralAlign);
                    break;
            }
            record.Write(mWriter);
        }

        /// <summary>
        /// Writes EOF and disposes the stream; later calls do nothing.
        /// </summary>
        public void Close()
        {
            if (mClosed) return;
            mClosed = true;
            new EofRecord().Write(mWriter);
            mWriter.Dispose();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
