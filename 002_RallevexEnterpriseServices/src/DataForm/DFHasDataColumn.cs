/*
 * Serves as the base for columns that store values in an object array indexed by a row's RowID.
 * The buffer starts empty, so the table must size it through SetCapacity before rows are read or
 * written. Insert and Remove shift elements within the fixed buffer length.
 */
using System;
using Rallevex.Utils;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.DataForm
{
    [Serializable]
    public abstract class DFHasDataColumn : DFDataColumnBase
    {
        protected object[] mBuffer = Array<object>.Empty;
        protected DFHasDataColumn(String name, Type columnType,IDictionary<string,object> extProperties) : base(name, columnType, extProperties) { }



        public object this[DFDataRow row]
        {
            get
            {
                return mBuffer[row.RowID];
            }
            set
            {
                mBuffer[row.RowID] = value;
            }
        }

        public object Sum
        {
            get;
            set;
        }

        public void SetCapacity(int capacity)
        {
            // Capacity may only grow. Array.Resize keeps existing values, so going from 4 to 8
            // keeps slots 0 to 3 and adds nulls at 4 to 7.
            PCheck.Assert(capacity > mBuffer.Length, "{0}/{1}", capacity, mBuffer.Length);
            Array.Resize<object>(ref mBuffer,capacity);
        }

        public void Insert(int pos)
        {
            Array.Copy(mBuffer, pos, mBuffer, pos + 1, mBuffer.Length - (pos + 1));
            mBuffer[pos] = null;
        }

        public void Remove(int pos)
        {
            Array.Copy(mBuffer, pos+1, mBuffer, pos, mBuffer.Length - (pos + 1));
        }
    }
}
