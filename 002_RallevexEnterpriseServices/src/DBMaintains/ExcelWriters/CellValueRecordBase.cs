namespace Rallevex.EnterpriseServices.DBMaintains.ExcelWriters
{
    /// <summary>
    /// A BIFF2 cell record: row, column and the three cell attribute bytes, then the value the
    /// subclass writes. dataLen is the length of that value, so the record is 7 bytes longer.
    /// </summary>
    internal abstract class CellValueRecordBase : BiffRecord
    {
        private readonly ushort mRow;
        private readonly ushort mCol;
        private readonly byte mHiddenLocked;
        private readonly byte mFont;
        private readonly byte mAlign;

        protected CellValueRecordBase(short opCode, short dataLen, ushort row, ushort col,
                byte hiddenLocked, byte font, byte align)
            : base(opCode, (short)(dataLen + 7))
        {
            mRow = row;
            mCol = col;
            mHiddenLocked = hiddenLocked;
            mFont = font;
            mAlign = align;
        }

        public override void Write(BiffWriter writer)
        {
            base.Write(writer);
            writer.Write(mRow).Write(mCol);
            writer.Write(mHiddenLocked).Write(mFont).Write(mAlign);
        }
    }
}
