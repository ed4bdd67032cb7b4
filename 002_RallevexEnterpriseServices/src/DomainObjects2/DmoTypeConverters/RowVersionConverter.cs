/*
 * Maps a row version to a single non-null int column. Reading a database null fails an assertion,
 * and writing turns -1 into 0. It never reports a change, so a row version on its own does not
 * mark an object as modified.
 */
using System.Data;
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DmoTypeConverters
{
    internal sealed class RowVersionConverter : IDmoTypeConverter
    {
        #region IDmoTypeConverter 成员

        public ITypeDesc Type
        {
            get { return TypeDesc.Get(typeof (int)); }
        }

        public MetaType GetDBType(int index)
        {
            // The column definition is forced to NOT NULL, matching the read check.
            MetaType metaType = MetaType.CreateDefault(typeof (int));
            metaType.AllowNull = false;
            return metaType;
        }

        public int MappedColumns
        {
            get { return 1; }
        }

        public object FromDB(IDmoSessionService session, IDataRecord reader, int startIndex, object owner)
        {
            PCheck.IsNotNullA(reader, "reader");
            // The message points users to the nullable int type for columns that can be null.
            PCheck.IsFalse(reader.IsDBNull(startIndex),
                           "'{0}不支持空值，请使用'{0}?'类型", typeof (int).FullName);
            return reader.GetValue(startIndex); // int_rowVerion
        }

        public object ToDB(int index, object value)
        {
            // Requires a boxed int; null or another type throws on the cast. -1 is written as 0,
            // while any other value such as 5 passes through unchanged.
            int i = (int) value;

            // Default new value
            if (i == -1)
                return 0;

            return value;
        }

        public object Backup(object value)
        {
            return value;
        }

        public object Restore(object backupDate)
        {
            return backupDate;
        }

        /// <summary>
        /// Always false, whatever the values.
        /// </summary>
        public bool IsModified(object value, object backupData)
        {
            return false;
        }

        #endregion
    }
}
