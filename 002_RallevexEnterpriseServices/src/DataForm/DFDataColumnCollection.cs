/*
 * Holds the ordered column list of one DFDataTable and also serves as that table's IDFInfo. Every
 * column added, by insert or by replacement, is asserted serializable, bound to the owning table,
 * and given a value buffer matching the table's current row capacity. Name lookup is an ordinal
 * linear scan. The IDFInfo field view is an adapter over this collection, built on first use and
 * excluded from serialization.
 */
using System;
using System.Collections.ObjectModel;
using Rallevex.Utils;
using Rallevex.Utils.Collections;


namespace Rallevex.EnterpriseServices.DataForm
{
    [Serializable]
    public sealed partial class DFDataColumnCollection : Collection<IDFDataColumn>, IDFInfo
    {
        private readonly DFDataTable mOwner;
        [NonSerialized]
        private IStringKeyedCollection<IDFField> mFields;

        internal DFDataColumnCollection(DFDataTable owner)
        {
            mOwner = owner;
        }

        protected override void SetItem(int index, IDFDataColumn item)
        {
            base.SetItem(index, item);
            OnAddColumn(item);
        }

        /// <summary>
        /// A capacity of 0 means no rows are allocated yet, so SetCapacity is skipped.
        /// DFHasDataColumn.SetCapacity asserts that the buffer grows, and a zero request on an
        /// empty buffer would fail that assertion.
        /// </summary>
        private void OnAddColumn(IDFDataColumn item)
        {
            PCheck.Assert(item.GetType().EIsDefined<SerializableAttribute>(true), "'{0}'需要支持序列化", Converter.DumpType(item));
            item.SetOwner(mOwner);
            if (mOwner.Rows.Capacity != 0)
            {
                item.SetCapacity(mOwner.Rows.Capacity);
            }
        }

        protected override void InsertItem(int index, IDFDataColumn item)
        {
            base.InsertItem(index, item);
            OnAddColumn(item);
        }

        /// <summary>
        /// Returns the first column whose Name matches by ordinal, case-sensitive comparison. With
        /// no match, PCheck.Fail is called and null is returned.
        /// </summary>
        internal IDFDataColumn IndexByName(string name)
        {
            foreach (var col in this)
            {
                if (string.CompareOrdinal(name, col.Name) == 0)
                {
                    return col;
                }
            }
            PCheck.Fail("没有名为'{0}'的DFDataColumn", name);
            return null;
        }

        IStringKeyedCollection<IDFField> IDFInfo.Fields
        {
            get
            {
                if (mFields == null)
                {
                    mFields = new StringKeyedCollectionReadOnlyAdapter<IDFDataColumn, IDFField>(this);
                }
                return mFields;
            }
        }

        /// <summary>
        /// When the lookup gives an index that RemoveAt rejects, the resulting
        /// ArgumentOutOfRangeException is rethrown as RallevexLibException naming the column.
        /// </summary>
        public void Remove(string name)
        {
            try
            {
                RemoveAt(this.EIndexOf(x => x.Name == name));
            }
            catch(ArgumentOutOfRangeException)
            {
                throw new RallevexLibException("[DFDataTable] 列'{0}'不存在", name);
            }
        }

        string IDFInfo.Name
        {
            get { return "DFDataTable"; }
        }

        string IDFInfo.LogicName
        {
            get { return "DFDataTable"; }
        }

        IDFLiveInfo IDFInfo.GetLiveInfo(object dfObject)
        {
            throw new NotSupportedException();
        }
    }
}
