/*
 * A table column stores its cells in an object array indexed by each row's RowID, plus one
 * separate Sum value that the summary row subclass reads and writes instead of the array.
 * Composite RPC types are rejected at construction. The buffer only grows through SetCapacity,
 * while Insert and Remove shift cells inside the fixed-length buffer.
 */
namespace Rallevex.JsonRpc.Client.Data
{
    using System;
    using System.Diagnostics;

    [Serializable]
    public sealed class DFDataColumn
    {
        readonly string mName;
        readonly string mFieldRpcType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object mSum;
        private object[] mBuffer = new object[0];

        public DFDataColumn(string name, string fieldRpcType)
        {
            // Object, list, many-list and dict RPC types throw ArgumentException, so only the
            // remaining types ever reach a column.
            InvalidColumnTypes(fieldRpcType);
            mName = name;
            mFieldRpcType = fieldRpcType;
        }

        private static void InvalidColumnTypes(string ts)
        {
            if (RpcType.IsRpcObject(ts) || RpcType.IsManyListRpcType(ts) || RpcType.IsListType(ts) || RpcType.IsDictType(ts))
            {
                throw new ArgumentException("DFDataTable do not support " + ts + " column type");
            }
        }

        public string Name { get { return mName; } }
        public string FieldRpcType { get { return mFieldRpcType; } }

        public object this[DFDataRow row]
        {
            get { return mBuffer[row.RowID]; }
            set { mBuffer[row.RowID] = value; }
        }

        public object Sum
        {
            get { return mSum; }
            set { mSum = value; }
        }

        public void SetCapacity(int capacity)
        {
            // The new capacity must exceed the current length, so asking for the same size or a
            // smaller one fails the assertion.
            PCheck.Assert(capacity > mBuffer.Length, "{0}/{1}", capacity, mBuffer.Length);
            Array.Resize(ref mBuffer, capacity);
        }

        public void Insert(int pos)
        {
            // Shifts the cells from pos onward one slot right and drops the last cell, so the
            // length is unchanged: with length 4 and pos 1, [a,b,c,d] becomes [a,null,b,c].
            Array.Copy(mBuffer, pos, mBuffer, pos + 1, mBuffer.Length - pos - 1);
            mBuffer[pos] = null;
        }

        public void Remove(int pos)
        {
            // Shifts the cells after pos one slot left without clearing the final slot: with pos
            // 1, [a,b,c,d] becomes [a,c,d,d].
            Array.Copy(mBuffer, pos + 1, mBuffer, pos, mBuffer.Length - pos - 1);
        }
    }

    [Serializable]
    sealed class DFSumDataRow : DFDataRow
    {
        public DFSumDataRow(DFDataColumnCollection columns, int rowID) : base(columns, rowID)
        {
        }

        /// <summary>
        /// Cell access goes to the column's Sum, so this row never touches the buffer or uses its
        /// RowID.
        /// </summary>
        public override object this[DFDataColumn col]
        {
            get { return col.Sum; }
            set { col.Sum = value; }
        }
    }
}
