/*
 * Maps a byte[] property to one column. A database null reads back as null, and a null value is
 * written as DBNull. Backup keeps the array reference it is given. Change detection therefore
 * compares reference first, then length and bytes.
 */
using System;
using System.Data;
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DmoTypeConverters
{
    /// <summary>
    /// ȱʡ ByteArray PersistentProperty Accessor
    /// </summary>
    internal sealed class ByteArrayDmoTypeConverter : IDmoTypeConverter
    {
        #region IDmoTypeConverter 成员

        public ITypeDesc Type
        {
            get { return TypeDesc.Get(typeof (byte[])); }
        }

        public MetaType GetDBType(int index)
        {
            return MetaType.CreateDefault(typeof (byte[]));
        }

        public int MappedColumns
        {
            get { return 1; }
        }

        /// <summary>
        /// Asserts that a non-null value really is a byte[], and returns the provider's array as
        /// read.
        /// </summary>
        public object FromDB(IDmoSessionService session, IDataRecord reader, int startIndex, object owner)
        {
            PCheck.IsNotNullA(reader, "reader");

            if (reader.IsDBNull(startIndex))
                return null;

            object data = reader.GetValue(startIndex);
            PCheck.Assert(data is byte[]);
            return data;
        }

        public object ToDB(int index, object value)
        {
            return value ?? DBNull.Value;
        }

        public object Backup(object value)
        {
            PCheck.Assert(value == null || value is byte[]);
            return value;
        }

        public object Restore(object backupDate)
        {
            return backupDate;
        }

        /// <summary>
        /// Same reference or both null means unchanged; exactly one null means changed. Otherwise
        /// the arrays are compared by length, then byte by byte: {1,2,3} vs {1,2,4} differ at index
        /// 2 and count as modified.
        /// </summary>
        public bool IsModified(object value, object backupData)
        {
            if (ReferenceEquals(value, backupData))
                return false;

            if (value == null || backupData == null)
                return true;
            
            byte[] thisBytes = (byte[]) value;
            byte[] backupBytes = (byte[]) backupData;

            if (thisBytes.Length != backupBytes.Length)
                return true;

            for (int i = 0; i < thisBytes.Length; ++i)
                if (thisBytes[i] != backupBytes[i])
                    return true;

            return false;
        }

        #endregion
    }
}
