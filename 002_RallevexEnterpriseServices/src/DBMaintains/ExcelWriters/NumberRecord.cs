/*
 * Writes the NUMBER cell record body. After the base's header, row, column and attribute bytes
 * comes the 8-byte double, so the record length is 7 + 8 = 15.
 */
namespace Rallevex.EnterpriseServices.DBMaintains.ExcelWriters
{
    /// <summary>
    /// NUMBER cell (0x03): an IEEE double.
    /// </summary>
    internal sealed class NumberRecord : CellValueRecordBase
    {
        private readonly double mValue;

        public NumberRecord(ushort row, ushort col, double val, CellHiddenLocked hiddenlocked,
                CellFont cellFontUsed, CellAlignment align)
            : base(0x03, 8, row, col, (byte)hiddenlocked, (byte)cellFontUsed, (byte)align)
        {
            mValue = val;
        }

        public override void Write(BiffWriter writer)
        {
            base.Write(writer);
            writer.Write(mValue);
        }
    }
}
