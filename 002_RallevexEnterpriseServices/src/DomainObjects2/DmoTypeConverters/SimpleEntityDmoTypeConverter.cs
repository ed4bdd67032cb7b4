/*
 * Treats a whole domain object as one composite value spanning all its fields' physical columns.
 * Reading creates an instance, fills the AsSelect fields from consecutive columns, and queues a
 * loader task for each one-to-many field. Writing and type lookup split the composite column index
 * into a field and that field's local index, then delegate to the field's converter. Backup packs
 * per-field values, skipping read-only fields; IsModified compares against that array and
 * RestoreByRef writes it back. Plain Restore is not supported.
 */
using System;
using System.Data;
using System.Linq;
using Rallevex.EnterpriseServices.DomainObjects2.DmoInfos;
using Rallevex.EnterpriseServices.DomainObjects2.Tasks;
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DmoTypeConverters
{
    /// <summary>
    /// 将单一对象的各属性作为一个整体进行数据的读取、插入或更新
    /// </summary>
    internal sealed class SimpleEntityDmoTypeConverter : IDmoTypeConverter
    {
        private readonly ITypeDesc mType;
        /// <summary>
        /// Filled on first use through the DmoInfo property.
        /// </summary>
        private DmoInfo mDmoInfo;

        public SimpleEntityDmoTypeConverter(Type dmoClass)
            : this(TypeDesc.Get(dmoClass))
        {
        }

        public SimpleEntityDmoTypeConverter(ITypeDesc dmoClass)
        {
            PCheck.IsNotNullA(dmoClass, "dmoClass");
            mType = dmoClass;
        }

        public ITypeDesc Type
        {
            get { return mType; }
        }

        private DmoInfo DmoInfo
        {
            get
            {
                if (mDmoInfo == null)
                    mDmoInfo = DmoInfo.Get(mType);
                return mDmoInfo;
            }
        }

        public int MappedColumns
        {
            // Sums every field's mapped columns, AsSelect or not: fields mapping 1, 2 and 1 give
            // 4.
            get { return DmoInfo.Fields.Sum(x => x.MappedColumns); }
        }

        public MetaType GetDBType(int index)
        {
            IDmoFieldInfo field;
            int colIndex;
            // Splits the composite index into the owning field and the column index local to that
            // field.
            DmoInfo.SplitColumnIndex(index, out field, out colIndex);
            return field.TypeConverter.GetDBType(colIndex);
        }

        public object FromDB(IDmoSessionService session, IDataRecord record, int startIndex, object owner)
        {
            PCheck.IsNotNullA(record, "reader");

            object dmo = DmoInfo.CreateInstance();

            // Advances only past AsSelect fields, so the record must hold exactly those fields'
            // columns, in DmoInfo.Fields order, starting at startIndex.
            int index = startIndex;

            foreach (IDmoFieldInfo field in DmoInfo.Fields)
            {
                //
                // 作为一对多集合的对象将不以"SELECT"方式从父表取数据
                //
                if ((field.ActionFlags & DmoFieldActionFlags.AsSelect) == 0)
                    continue;

                object value = field.TypeConverter.FromDB(session, record, index, dmo);
                field.SetValue(dmo, value);
                index += field.MappedColumns;
            }

            // One-to-many collections are not read from this record; a loader task is queued per
            // field and fills them when the session's tasks run.
            foreach (OneToManyFieldInfo field in DmoInfo.OneToManyFields)
                session.AddTask(new OneToManyPropertyLoader(dmo, DmoInfo, field));

            return dmo;
        }

        public object ToDB(int index, object value)
        {
            IDmoFieldInfo field;
            int colIndex;
            DmoInfo.SplitColumnIndex(index, out field, out colIndex);

            // value is the whole domain object; only the field owning this column is read from it.
            object fieldValue = field.GetValue(value);
            return field.TypeConverter.ToDB(colIndex, fieldValue);
        }

        public object Backup(object value)
        {
            PCheck.IsNotNullA(value, "value");

            // 创建数组，保存每一个属性值, 注意ReadOnly列不参于保存
            // 因为创建时各.OLD属性为 null
            object[] backupData = new object[DmoInfo.Fields.Count];
            int pos = 0;
            foreach (IDmoFieldInfo field in DmoInfo.Fields)
            {
                if (IsReadonly(field)) continue;

                backupData[pos++] = field.TypeConverter.Backup(field.GetValue(value));
            }

            return backupData;
        }

        public object Restore(object backupData)
        {
            // A composite backup must be written into an existing object, which RestoreByRef
            // takes.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Walks the fields in the same order and skips the same read-only fields as Backup, so the
        /// positions line up.
        /// </summary>
        public void RestoreByRef(object obj, object propSet)
        {
            PCheck.IsNotNullA(obj, "obj");
            PCheck.IsNotNullA(propSet, "propSet");

            object[] values = (object[]) propSet;
            int pos = 0;

            foreach (IDmoFieldInfo field in DmoInfo.Fields)
            {
                if (IsReadonly(field)) continue;
                field.SetValue(obj, field.TypeConverter.Restore(values[pos]));
                pos++;
            }
        }

        private static bool IsReadonly(IDmoFieldInfo field)
        {
            return (field.ActionFlags & DmoFieldActionFlags.Readonly) != 0;
        }

        public bool IsModified(object value, object backupData)
        {
            PCheck.IsNotNullA(value, "value");
            PCheck.IsNotNullA(backupData, "backupData");

            object[] backupProps = backupData as object[];
            PCheck.IsNotNull(backupProps,
                             "Internal error: DAA44DCC-A755-4c13-ABD6-F953AC8D091E");

            // 模型定义发生了改变????
            PCheck.Assert(backupProps.Length == DmoInfo.Fields.Count,
                          "Internal error: d4565224-2d51-41e7-a794-8ef9b3425e53");

            // Uses the same packing as Backup and returns true at the first field whose converter
            // reports a change.
            int pos = 0;
            foreach (IDmoFieldInfo field in DmoInfo.Fields)
            {
                if (IsReadonly(field)) continue;
                if (field.TypeConverter.IsModified(field.GetValue(value), backupProps[pos++]))
                    return true;
            }
            return false;
        }
    }
}
