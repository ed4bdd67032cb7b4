namespace Rallevex.EnterpriseServices.DBMaintains.ExcelWriters
{
    /// <summary>
    /// CODEPAGE (0x42): the code page of the sheet's text, 936 (GBK) as BiffWriter encodes it;
    /// without it a reader takes the text as its own default code page.
    /// </summary>
    internal sealed class CodePageRecord : BiffRecord
    {
        private const short Gbk = 936;

        public CodePageRecord() : base(0x42, 2)
        {
        }

        public override void Write(BiffWriter writer)
        {
            base.Write(writer);
            writer.Write(Gbk);
        }
    }
}
