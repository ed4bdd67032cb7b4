using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;

namespace Rallevex.EnterpriseServices.DBMaintains
{
    /// <summary>
    /// class is a read-only, forward-only cursor implementation over an enumerable collection of T,
    /// implementing System.Data.IDataReader, specifically for the purpose of working with
    /// SqlBulkCopy (but can be used for anything that might need an updateable
    /// implementation of the IDataReader, e.g. Stored Procedures that accept
    /// Arrays as input).
    /// </summary>
    internal sealed class DataReaderForSqlBulkLoader : IDataReader
    {
        /// <summary>
        /// Each row holds values by column position; GetValue indexes the dictionary by ordinal.
        /// </summary>
        private readonly List<OrderedDictionary> mRows;
        /// <summary>
        /// Only the length is used, and it sets FieldCount.
        /// </summary>
        private readonly DataColumnDef[] mCols;

        /// <summary>
        /// The index of the current item in the collection.
        /// </summary>
        private int mIndex = -1;

        /// <summary>
        /// The rows list is held as given, not copied, so changing it while reading changes what is
        /// read.
        /// </summary>
        public DataReaderForSqlBulkLoader(List<OrderedDictionary> rows, DataColumnDef[] cols)
        {
            mRows = rows;
            mCols = cols;
        }

        #region IDataReader Members
        /// <summary>
        /// Holds no unmanaged resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
            //nothing to do
        }

        public string GetName(int i)
        {
            throw new NotImplementedException("GetName");
        }

        public string GetDataTypeName(int i)
        {
            throw new NotImplementedException("GetDataTypeName");
        }

        public Type GetFieldType(int i)
        {
            throw new NotImplementedException("GetFieldType");
        }

        /// <summary>
        /// Valid only after a Read that returned true. Before that, or past the end, the index is
        /// out of range.
        /// </summary>
        public Object GetValue(int i)
        {
            return mRows[mIndex][i];
        }

        public int GetValues(Object[] values)
        {
            throw new NotImplementedException("GetValues");
        }

        public int GetOrdinal(String name)
        {
            throw new NotImplementedException("GetOrdinal");
        }

        public bool GetBoolean(int i)
        {
            throw new NotImplementedException("GetBoolean");
        }

        public Byte GetByte(int i)
        {
            throw new NotImplementedException("GetByte");
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            throw new NotImplementedException("GetBytes");
        }

        public Char GetChar(int i)
        {
            throw new NotImplementedException("GetChar");
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            throw new NotImplementedException("GetChars");
        }

        public Guid GetGuid(int i)
        {
            throw new NotImplementedException("GetGuid");
        }

        public Int16 GetInt16(int i)
        {
            throw new NotImplementedException("GetInt16");
        }

        public Int32 GetInt32(int i)
        {
            throw new NotImplementedException("GetInt32");
        }

        public long GetInt64(int i)
        {
            throw new NotImplementedException("GetInt64");
        }

        public float GetFloat(int i)
        {
            throw new NotImplementedException("GetFloat");
        }

        public double GetDouble(int i)
        {
            throw new NotImplementedException("GetDouble");
        }

        public String GetString(int i)
        {
            throw new NotImplementedException("GetString");
        }

        public Decimal GetDecimal(int i)
        {
            throw new NotImplementedException("GetDecimal");
        }

        public DateTime GetDateTime(int i)
        {
            throw new NotImplementedException("GetDateTime");
        }

        public IDataReader GetData(int i)
        {
            throw new NotImplementedException("GetData");
        }

        public bool IsDBNull(int i)
        {
            throw new NotImplementedException("IsDBNull");
        }

        /// <summary>
        /// Gives the number of column definitions, which may differ from the entries in a row.
        /// </summary>
        public int FieldCount { get { return mCols.Length; } }

        object IDataRecord.this[int i]
        {
            get { throw new NotImplementedException("int index property"); }
        }

        object IDataRecord.this[string name]
        {
            get { throw new NotImplementedException("string index property"); }
        }

        /// <summary>
        /// Only the members a bulk copy uses by ordinal work; the rest throw, so any caller that
        /// closes the reader or asks for names or types fails.
        /// </summary>
        public void Close()
        {
            throw new NotImplementedException("close");
        }
        public DataTable GetSchemaTable()
        {
            throw new NotImplementedException("GetSchemaTable, oh no");
        }
        public bool NextResult()
        {

            //advances the data reader to the next result, when reading the results of a batch of statements.
            //For us, there is only a single result, we have performed no batching.
            throw new NotImplementedException("NextResult");
        }

        /// <summary>
        /// Advances the data reader to the next record.
        /// </summary>
        /// <returns><b>true</b> if there are more records, otherwise <b>false</b>.</returns>
        public bool Read()
        {
            mIndex += 1;
            return mIndex < mRows.Count;
        }

        public int Depth
        {
            get { throw new NotImplementedException("Depth property"); }
        }

        public bool IsClosed
        {
            get { throw new NotImplementedException("IsClosed property"); }
        }

        public int RecordsAffected
        {
            get { throw new NotImplementedException("RecordsAffected proeprty"); }
        }
        #endregion
    }
}
