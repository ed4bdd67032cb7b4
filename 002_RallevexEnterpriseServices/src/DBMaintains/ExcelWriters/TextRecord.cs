/*
 * Serializes a text cell as BIFF record type 0x04: the base cell output followed by the string
 * value.
 */
namespace Rallevex.EnterpriseServices.DBMaintains.ExcelWriters
{
    internal sealed class TextRecord : CellValueRecordBase
    {
        #region Private Memebers
        private readonly string mValue;
        #endregion

        #region Constructor
        /// <summary>
        /// The base receives 1 plus the encoded string length as extra length, and the
        /// hidden/locked, font and alignment enums narrowed to bytes.
        /// </summary>
        public TextRecord(ushort row, ushort col, string val, CellHiddenLocked hiddenlocked,
                CellFont cellFontUsed, CellAlignment align)
            : base(0x04, (short)(1 + BiffWriter.GetLength(val)),
            row, col, (byte)hiddenlocked, (byte)cellFontUsed, (byte)align)
        {
            this.mValue = val;
        }
        #endregion

        #region Public Properties
        public string Value { get { return this.mValue; } }
        #endregion

        public override void Write(BiffWriter writer)
        {
            base.Write(writer);
            writer.Write(this.Value);
        }
    }
}
