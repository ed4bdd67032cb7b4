/*
 * Maps a string property to one column. A database null reads back as null, and a null value is
 * written as DBNull. Backup returns the value itself, and change detection compares by value.
 */
using System;
using System.Data;
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DmoTypeConverters
{
    /// <summary>
    /// ȱʡ string PersistentProperty Accessor.
    /// </summary>
    internal sealed class StringDmoTypeConverter : IDmoTypeConverter
    {
        #region IDmoTypeConverter 成员

        public ITypeDesc Type
        {
            get { return TypeDesc.Get(typeof (string)); }
        }

        public MetaType GetDBType(int index)
        {
            return MetaType.CreateDefault(typeof (string));
        }

        public int MappedColumns
        {
            get { return 1; }
        }

        /// <summary>
        /// GetString is used directly, so a non-string column type fails at read time.
        /// </summary>
        public object FromDB(IDmoSessionService session, IDataRecord reader, int startIndex, object owner)
        {
            PCheck.IsNotNullA(reader, "reader");

            if (reader.IsDBNull(startIndex)) return null;
            return reader.GetString(startIndex);
        }

        public object ToDB(int index, object value)
        {
            return value ?? DBNull.Value;
        }

        public object Backup(object value)
        {
            PCheck.Assert(value == null || value is string);
            return value;
        }

        public object Restore(object backupDate)
        {
            return backupDate;
        }

        /// <summary>
        /// A null backup counts as modified only when the value is non-null. Otherwise string
        /// Equals compares content: two separate "abc" instances are unchanged, while null vs "" is
        /// modified.
        /// </summary>
        public bool IsModified(object value, object backupData)
        {
            if (backupData == null) return value != null;
            return !backupData.Equals(value);
        }

        #endregion
    }
}
