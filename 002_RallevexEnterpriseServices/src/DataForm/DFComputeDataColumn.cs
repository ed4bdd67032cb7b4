/*
 * Implements a data column whose values are never stored but produced on demand. Reading a row's
 * cell calls the OnCompute delegate with that row. The column's Sum calls OnComputeSum with the
 * owning table when one is set, and returns null otherwise. No value buffer exists, so the
 * capacity, insert and remove hooks do nothing, and assignments to cells or to Sum have no effect.
 * Input passed to ValidAndConvert is returned unchanged.
 */
using System;
using Rallevex.Utils;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.DataForm
{
    [Serializable]
    public class DFComputeDataColumn : DFDataColumnBase, IDFDataColumn, IDFField, IDFFieldCore, INamedItem
    {
        /// <summary>
        /// This form leaves OnCompute unset, so a delegate must be assigned before the first cell
        /// read, because the getter checks it with PCheck.IsNotNull.
        /// </summary>
        public DFComputeDataColumn(string name,Type columnType) : this(name, columnType, null) { }

        public DFComputeDataColumn(String name, Type columnType, Func<DFDataRow, object> compute)
            : base(name, columnType, null)
        {
            OnCompute = compute;
        }

        private Func<DFDataRow, object> mOnCompute;

        public Func<DFDataRow, object> OnCompute
        {
            get
            {
                PCheck.IsNotNull(mOnCompute,"请设置OnCompute属性");
                return mOnCompute;
            }
            set { mOnCompute = value; }
        }

        private Func<DFDataTable,object> mOnComputeSum;

        public Func<DFDataTable,object> OnComputeSum
        {
            get { return mOnComputeSum; }
            set { mOnComputeSum = value; }
        }

        public object this[DFDataRow row]
        {
            get
            {
                return OnCompute(row);
            }
            set
            {
            }
        }

        public object Sum
        {
            get
            {
                if (OnComputeSum != null)
                {
                    return OnComputeSum(Owner);
                }
                return null;
            }
            set
            {
            }
        }

        public void SetCapacity(int capacity)
        {
        }

        public void Insert(int pos)
        {
        }

        public void Remove(int pos)
        {
        }


        public void ValidateAndSet(object owner, object userInput)
        {
            
        }

        public object ValidAndConvert(object userInput)
        {
            return userInput;
        }
    }
}
