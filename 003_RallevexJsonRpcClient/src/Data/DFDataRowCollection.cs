/*
 * Tracks the row count and the shared capacity of a column-oriented table. Rows have no storage of
 * their own: inserting or removing a row tells every column to insert or remove a cell at that
 * position, and growing the capacity resizes every column. Indexing and enumeration create
 * DFDataRow views for positions 0 to Count-1 on demand. Rows change only through NewRow, Insert
 * and RemoveAt. Most IList and ICollection members, including the explicit Add and Clear and the
 * non-generic enumerator, throw NotSupportedException.
 */
namespace Rallevex.JsonRpc.Client.Data
{
    using System;
    using System.Linq;
    using System.Collections;
    using System.Collections.Generic;


    /// <summary>DFDataRow的集合</summary>
    [Serializable()]
    public class DFDataRowCollection : IList<DFDataRow>, IList, ICollection<DFDataRow>, IEnumerable<DFDataRow>, IEnumerable, ICollection {
        private readonly DFDataColumnCollection mColumns;
        /// <summary>
        /// Number of rows currently present in every column.
        /// </summary>
        private int mCount;
        /// <summary>
        /// Number of cells each column has been sized for; a row beyond this needs SetCapacity
        /// first.
        /// </summary>
        private int mCapacity;

        void IList<DFDataRow>.Insert(int index,DFDataRow row) {
            throw NotSupported();
        }

        void ICollection<DFDataRow>.Add(DFDataRow item) {
            throw new NotSupportedException();
        }

        void ICollection<DFDataRow>.Clear() {
            throw NotSupported();
        }

        internal DFDataRowCollection(DFDataColumnCollection columns,int capacity) {
            mColumns=columns;
            mCapacity=capacity;
        }

        /// <summary>增加容量</summary>
        /// <remarks>
        /// 增加数据源的容量
        /// </remarks>
        private void IncreaseCapacity(){
            // Grows by a fixed step of 128 over the current count; for example, with the default
            // capacity 50, inserting the 51st row raises the capacity to 178.
            SetCapacity(this.Count+128);
        }
        
        private void SetCapacity(int capacity) {
            // Capacity only grows; every column is resized before mCapacity is updated.
            PCheck.Assert(capacity>Capacity);
              
            foreach(var col in mColumns){
                col.SetCapacity(capacity);
            }

            mCapacity=capacity;
        }

        /// <summary>索引制定位置上的行</summary>
        public DFDataRow this[int index]{
            get{
                PCheck.Assert(index>=0 && index<Count,"Invalid index {0}",index);
                // A new view object is made on each read, so rows from separate reads are never
                // the same reference.
                return new DFDataRow(mColumns,index);
            }
            set{
                throw NotSupported();
            }
        }

        bool ICollection<DFDataRow>.IsReadOnly {
            get {
                return true;
            }
        }

        /// <summary>数量</summary>
        /// <remarks>当前已经加入此容器的DFDataRow的数量</remarks>
        public int Count {
            get {
                return mCount;
            }
        }

        /// <summary>返回遍历器</summary>
        public IEnumerator<DFDataRow> GetEnumerator() {
            // Count is captured when enumeration starts.
            return Enumerable.Range(0, Count).Select(x => this[x]).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            throw NotSupported();
        }

        internal int Capacity {
            get {
                return mCapacity;
            }
        }

        /// <summary>创建一行,并设定其中的值</summary>
        /// <remarks>
        /// rowValues的每一项分别插入到新行的列中
        /// </remarks>
        public DFDataRow NewRow(IEnumerable rowData) {
            DFDataRow row=NewRow();
            int index=0;         
            // Values are assigned by position starting at column 0. Fewer values than columns
            // leave the remaining cells unassigned, and more values than columns make the column
            // lookup throw.
            foreach(var t in rowData){
                row[index++]=t;
            }

            return row;
        }

        /// <summary>创建一个新行</summary>
        /// <remarks>新行被插入到数据集的最后一行，需要后续指定数据列值</remarks>
        public DFDataRow NewRow(){
            return Insert(Count);
        }

        private void EnsureCapacity(){
            // Grows only when full, so capacity is enlarged before any column receives the extra
            // cell.
            if(this.Count==Capacity){
                IncreaseCapacity();
            }
        }
        
        /// <summary>插入一个行</summary>
        /// <remarks>插入一个空行，需要后续指定值</remarks> 
        public DFDataRow Insert(int index){
            // index equal to Count is allowed and appends; NewRow relies on this to add at the
            // end.
            if(index>Count || index<0)
                throw new IndexOutOfRangeException();
                
            EnsureCapacity();

            foreach(var col in mColumns){
                col.Insert(index);
            }

            // Count is incremented only after all columns hold the new cell.
            mCount++;
            return new DFDataRow(mColumns,index);
        }
        /// <summary>移除一个行</summary>
        /// <remarks>移除指定位置的行</remarks>
        public void RemoveAt(int index){
            PCheck.Assert(index>=0 && index < Count, "pos out of Range");
            // Every column drops its cell at index; the capacity is not reduced.
            foreach(var col in mColumns){
                col.Remove(index);
            }
            mCount--;
        }

        
        private static Exception NotSupported() {
            return new NotSupportedException("DFDataRowCollection不支持此项操作");
        }

        int IList.Add(object obj) {
            throw NotSupported();
        }

        bool IList.Contains(object obj) {
            throw NotSupported();
        }

        void IList.Clear() {
            throw NotSupported();
        }

        int IList.IndexOf(object o) {
            throw NotSupported();
        }

        void IList.Insert(int index, object o) {
            throw NotSupported();
        }

        void IList.Remove(object o) {
            throw NotSupported();
        }

        void IList.RemoveAt(int index) {
            throw NotSupported();
        }

        object IList.this[int index] {
            get {
                return this[index];
            }
            set {
                // Assignment goes through the public indexer, which throws NotSupportedException.
                this[index]=(DFDataRow)value;
            }
        }

        bool IList.IsReadOnly {
            get {
                return true;
            }
        }

        bool IList.IsFixedSize {
            get {
                return true;
            }
        }

        void ICollection.CopyTo(Array array, int index) {
            throw NotSupported();
        }

        object ICollection.SyncRoot {
            get {
                return this;
            }
        }

        bool ICollection.IsSynchronized {
            get {
                return false;
            }
        }

        int IList<DFDataRow>.IndexOf(DFDataRow row) {
            throw NotSupported();
        }

        bool ICollection<DFDataRow>.Remove(DFDataRow row) {
            throw NotSupported();
        }

        public bool Contains(DFDataRow item) {
            throw NotSupported();
        }

        public void CopyTo(DFDataRow[] array,int arrayIndex) {
            throw NotSupported();
        }
    }
}
