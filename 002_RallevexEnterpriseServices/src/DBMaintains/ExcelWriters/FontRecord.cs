/*
 * Serializes a font entry as BIFF record type 0x31: the base record output, then the height, one
 * attribute byte, a zero byte and the font name.
 */
namespace Rallevex.EnterpriseServices.DBMaintains.ExcelWriters
{
    internal sealed class FontRecord : BiffRecord
    {
        #region Private Memebers
        private readonly short mHeight;
        private readonly FontFormatting mAttributes;
        private readonly string mName;
        #endregion

        #region Constructor

        /// <summary>
        /// The declared payload length is 5 plus BiffWriter.GetLength(name), so a change to the
        /// fields Write emits must change this figure too.
        /// </summary>
        public FontRecord(short height, FontFormatting attrs, string name)
            : base(0x31, (short)(5 + BiffWriter.GetLength(name)))
        {
            this.mHeight = height;
            this.mAttributes = attrs;
            this.mName = name;
        }
        #endregion

        #region Public Properties

        public short Height { get { return this.mHeight; } }
        public FontFormatting Attributes { get { return this.mAttributes; } }
        public string Name { get { return this.mName; } }

        #endregion

        #region Public Methods overrides

        public override void Write(BiffWriter writer)
        {
            base.Write(writer);
            writer.Write(this.Height).Write((byte)this.Attributes).Write((byte)0);
            writer.Write(this.Name);
        }

        #endregion
    }
}
