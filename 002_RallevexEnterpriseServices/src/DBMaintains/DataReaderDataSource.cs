/*
 * Exposes an IDataReader as a transfer data source and copies each record into one reused ordered
 * dictionary keyed by the reader's field names. The keys are fixed in the constructor, so Read
 * assigns values by position. Disposing the source disposes the reader.
 */
using System.Data;
using System.Collections.Specialized;
namespace Rallevex.EnterpriseServices.DBMaintains
{
    public class DataReaderDataSource : IDataTransferDataSource
    {
        private readonly IDataReader mReader;
        private readonly OrderedDictionary mCurrentRow;

        /// <summary>
        /// [ctor]
        /// </summary>
        /// <param name="reader">must not be null</param>
        public DataReaderDataSource(IDataReader reader)
        {
            mReader = reader;
            mCurrentRow = new OrderedDictionary(reader.FieldCount);

            // Keys are seeded here so that Read can assign by index; every value is null until the
            // first successful Read.
            for (int i = 0; i < mReader.FieldCount; i++)
                mCurrentRow[mReader.GetName(i)] = null;
        }

        #region IDataTransferDataSource ³ÉÔ±
        public void Dispose()
        {
            mReader.Dispose();
        }

        public bool Read()
        {
            bool result = mReader.Read();
            if (result)
            {
                for (int i = 0; i < mReader.FieldCount; i++)
                    mCurrentRow[i] = mReader.GetValue(i);
            }
            return result;
        }

        public void Open()
        {
            
        }

        public OrderedDictionary CurrentRow
        {
            get { return mCurrentRow; }
        }

       
        #endregion
    }

}
