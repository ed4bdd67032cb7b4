using System.Collections.Specialized;

namespace Rallevex.EnterpriseServices.DBMaintains
{
    /// <summary>
    /// A row that failed to transfer, with the reason. Description is settable so a
    /// ValidingDataRow handler can say why it rejects the row.
    /// </summary>
    public class InvalidDataRowEventArgs : DataRowEventArgs
    {
        private string m_description;

        public InvalidDataRowEventArgs(OrderedDictionary dataRow, string description) : base(dataRow)
        {
            m_description = description;
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }
    }
}
