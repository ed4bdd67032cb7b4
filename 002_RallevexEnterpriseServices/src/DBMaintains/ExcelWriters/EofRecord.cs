namespace Rallevex.EnterpriseServices.DBMaintains.ExcelWriters
{
    /// <summary>
    /// EOF (0x0A): ends the worksheet.
    /// </summary>
    internal sealed class EofRecord : BiffRecord
    {
        public EofRecord() : base(0x0A, 0)
        {
        }
    }
}
