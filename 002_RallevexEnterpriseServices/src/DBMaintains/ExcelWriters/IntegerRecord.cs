/*
 * Writes the INTEGER cell record body. The base writes the header, row, column and three attribute
 * bytes, then the 2-byte value follows, so the record length is 7 + 2 = 9.
 */
namespace Rallevex.EnterpriseServices.DBMaintains.ExcelWriters
{
    /// <summary>
    /// INTEGER cell (0x02): an unsigned 16-bit value.
    /// </summary>
    internal sealed class IntegerRecord : CellValueRecordBase
    {
        private readonly ushort mValue;

        public IntegerRecord(ushort row, ushort col, ushort val, CellHiddenLocked hiddenlocked,
                CellFont cellFontUsed, CellAlignment align)
            : base(0x02, 2, row, col, (byte)hiddenlocked, (byte)cellFontUsed, (byte)align)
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
