/*
 * Adapts a DBBackupFileReader to the row-by-row data source contract and projects each raw file
 * row onto a requested column list. The constructor maps each requested column by name to its
 * position among the file's columns. Read pulls the next raw row and copies the mapped values into
 * one reused ordered dictionary keyed by the requested names. Dispose ends reading on the reader.
 */
namespace Rallevex.EnterpriseServices.DBMaintains
{
    using System;
    using System.Collections.Specialized;
    using System.Data;
    using System.Linq;

    using Rallevex.Utils;
    using Rallevex.Utils.Serialization;

    
    public sealed class DBBackupFileDataSource : IDataTransferDataSource
    {
        private readonly DBBackupFileReader mReader;
        private readonly OrderedDictionary mCurrentRow;

        private readonly int[] mColIndexes;

        public DBBackupFileDataSource(DBBackupFileReader reader, DataColumnDef[] colsInFile, DataColumnDef[] cols)
        {
            mReader = reader;
            // Keys are seeded with DBNull so that CurrentRow has every requested column before the
            // first Read.
            mCurrentRow = new OrderedDictionary(cols.Length);
            foreach (var col in cols)
            {
                mCurrentRow[col.Name] = DBNull.Value;
            }
            // Position i holds the file index for cols[i]; for example, cols {B, A} against file
            // columns {A, B, C} gives {1, 0}.
            mColIndexes = cols.Select(col => Array.FindIndex(colsInFile, fileCol => fileCol.Name == col.Name)).ToArray();
        }

        #region IDataTransferDataSource ³ÉÔ±

        public void Open()
        {
        }

        public bool Read()
        {
            object[] data = mReader.ReadNextRow();
            // A null row from the reader marks the end of the data.
            if (data == null)
                return false;
            for (int i = 0; i < mColIndexes.Length; i++)
                mCurrentRow[i] = data[mColIndexes[i]];
            return true;
        }

        public OrderedDictionary CurrentRow
        {
            get { return mCurrentRow; }
        }

        #endregion

        #region IDisposable ³ÉÔ±

        public void Dispose()
        {
            mReader.EndRead();
        }

        #endregion
    }
}
