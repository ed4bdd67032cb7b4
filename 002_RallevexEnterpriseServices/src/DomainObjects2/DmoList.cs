/*
 * DmoCollectionBase keeps an ordered ArrayList of domain objects and routes list operations
 * through the change-tracking base. Adding or inserting registers an object as new, removing or
 * clearing registers it as deleted, and objects read from the database enter through AddLoaded. It
 * exposes this through IList, ICollection and an IBindingList that supports sorting but no
 * searching, indexes or change events. Through IDFXamlHasExtraValue it writes each element's state
 * and, on read, restores those states onto objects that are currently new. DmoCollection<T> adds
 * typed wrappers over the same base methods.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System;
using System.Linq;
using Rallevex.Utils;
using Rallevex.EnterpriseServices.DFXaml2;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    [Serializable]
    public abstract class DmoCollectionBase : DmoContainerBase, IDmoList, IBindingList, IList, IDFXamlHasExtraValue
    {
        /// <summary>
        /// The sort state is NonSerialized, so it resets to ascending and unsorted after
        /// deserialisation.
        /// </summary>
        [NonSerialized]
        private ListSortDirection mSortDirection = ListSortDirection.Ascending;
        [NonSerialized]
        private bool mIsSorted;
        [NonSerialized]
        private PropertyDescriptor mSortProperty;

        internal readonly ArrayList mList = new ArrayList();

        protected DmoCollectionBase()
        {
        }

        protected override void AddLoaded(object dmoObject)
        {
            // The base runs first, so a duplicate load fails before the list grows.
            base.AddLoaded(dmoObject);
            mList.Add(dmoObject);
        }

        protected virtual int BaseAdd(object obj)
        {
            AddNew(obj);
            return mList.Add(obj);
        }

        protected virtual void BaseInsert(int index, object obj)
        {
            AddNew(obj);
            mList.Insert(index, obj);
        }

        /// <summary>
        /// Only the position changes, with no change tracking. newIndex counts after the removal:
        /// for [a,b,c], Move(0,2) gives [b,c] and then [b,c,a].
        /// </summary>
        public void Move(int index, int newIndex)
        {
            object o = mList[index];
            mList.RemoveAt(index);
            mList.Insert(newIndex, o);
        }

        protected virtual void BaseRemove(object obj)
        {
            // An object that is not in the list is ignored.
            if (mList.Contains(obj))
            {
                AddDelete(obj);
                mList.Remove(obj);
            }
        }

        protected virtual int BaseIndexOf(object obj)
        {
            return mList.IndexOf(obj);
        }

        protected virtual bool BaseContains(object obj)
        {
            return mList.Contains(obj);
        }

        protected object BaseGet(int index)
        {
            return mList[index];
        }

        #region IList impl
        bool IList.IsReadOnly
        {
            get { return false; }
        }

        object IList.this[int index]
        {
            get { return BaseGet(index); }
            // Assigning through IList is rejected; the IList<T> indexer replaces by removal and
            // insertion instead.
            set { throw new NotSupportedException();}
        }

        public virtual void RemoveAt(int index)
        {
            BaseRemove(BaseGet(index));
        }

        void IList.Insert(int index, object value)
        {
            BaseInsert(index, value);
        }

        void IList.Remove(object value)
        {
            BaseRemove(value);
        }

        bool IList.Contains(object value)
        {
            return BaseContains(value);
        }

        public virtual void Clear()
        {
            // Each element is marked deleted, and AddDelete simply drops elements that were new.
            foreach (object o in mList)
                AddDelete(o);
            mList.Clear();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return mList.GetEnumerator();
        }

        int IList.IndexOf(object value)
        {
            return BaseIndexOf(value);
        }

        int IList.Add(object value)
        {
            return BaseAdd(value);
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }
        #endregion

        #region ICollection impl

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        public int Count
        {
            get { return mList.Count; }
        }

        public void CopyTo(Array array,int index)
        {
            mList.CopyTo(array,index);
        }

        public object SyncRoot
        {
            get { return this; }
        }
        #endregion

        #region IBindingList impl
        void IBindingList.AddIndex(PropertyDescriptor property)
        {
            // Not supported
            throw new NotSupportedException();
        }

        object IBindingList.AddNew()
        {
            // Not supported
            throw new NotSupportedException();
        }

        bool IBindingList.AllowEdit
        {
            get { return false; }
        }

        bool IBindingList.AllowNew
        {
            get { return false; }
        }

        bool IBindingList.AllowRemove
        {
            get { return false; }
        }

        int IBindingList.Find(PropertyDescriptor property, object key)
        {
            throw new NotSupportedException();
        }

        void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            // Sorts the list in place. RemoveSort only clears the flag and does not restore the
            // earlier order.
            mList.Sort(new PropertyComparer(property, direction));
            mIsSorted = true;
            mSortProperty = property;
            mSortDirection = direction;
        }

        bool IBindingList.IsSorted
        {
            get { return mIsSorted; }
        }

        void IBindingList.RemoveSort()
        {
            mIsSorted = false;
        }

        ListSortDirection IBindingList.SortDirection
        {
            get { return mSortDirection; }
        }

        PropertyDescriptor IBindingList.SortProperty
        {
            get { return mSortProperty; }
        }

        private sealed class PropertyComparer : IComparer
        {
            readonly PropertyDescriptor mProperty;
            readonly ListSortDirection mDir;

            public PropertyComparer(PropertyDescriptor property, ListSortDirection dir)
            {
                mProperty = property;
                mDir = dir;
            }

            public int Compare(object x, object y)
            {
                // Descending order negates the comparison of the two property values.
                if(mDir == ListSortDirection.Ascending)
                    return Comparer.DefaultInvariant.Compare(mProperty.GetValue(x), mProperty.GetValue(y));
                else
                    return -Comparer.DefaultInvariant.Compare(mProperty.GetValue(x), mProperty.GetValue(y));
            }
        }

        bool IBindingList.SupportsSorting
        {
            get { return true; }
        }

        /// <summary>
        /// Handlers are discarded and no change events are raised.
        /// </summary>
        event ListChangedEventHandler IBindingList.ListChanged
        {
            // Not supported
            add { }
            remove { }
        }

        void IBindingList.RemoveIndex(PropertyDescriptor property)
        {
            // Not supported
            throw new NotSupportedException();
        }

        bool IBindingList.SupportsChangeNotification
        {
            get { return false; }
        }

        bool IBindingList.SupportsSearching
        {
            get { return false; }
        }
        #endregion

        #region IDFXamlHasExtraValue impl
        object IDFXamlHasExtraValue.ExtraValue
        {
            get
            {
                // Lists deleted items, then modified ones, then as Loaded every element that is
                // neither listed already nor new; new elements get no entry. Example: with a
                // unchanged, b new, c edited and d removed, the result is d Deleted, c Modified, a
                // Loaded. Returns null when there are no entries.
                List<DmoCollectionItem> list = new List<DmoCollectionItem>();
                IDmoList me = this;

                System.Collections.IEnumerable deletedObjects = me.GetDeletedObjects();
                System.Collections.IEnumerable modifedObjects = me.GetModifedObjects();
                List<object> newObjects = me.GetNewObjects().Cast<object>().ToList();

                AddDmoCollectionItems(list, deletedObjects, DmoState.Deleted);
                AddDmoCollectionItems(list, modifedObjects, DmoState.Modified);
                foreach (object o in this)
                {
                    if (!Contains(list, o) && !Contains(newObjects, o))
                    {
                        list.Add(new DmoCollectionItem(o, DmoState.Loaded));
                    }
                }
                if (list.Count == 0)
                {
                    return null;
                } else
                {
                    return list.ToArray();
                }
            }

                  set 
          { 
              // Null is ignored. Every item must currently be new, as the asserts in
              // SetNewObjectToModified and SetNewObjectToLoaded require.
              DmoCollectionItem[] items = (DmoCollectionItem[])value; 
              if (items == null) 
                  return; 
              foreach (DmoCollectionItem item in items) 
              { 
                  switch (item.State) 
                  { 
                      case DmoState.Deleted: 
                          // A deleted item is first loaded (snapshot and list) and then removed,
                          // which records it as deleted and takes it out of the list.
                          AddLoaded(item.Obj); 
                          BaseRemove(item.Obj); 
                          break; 
                      case DmoState.Modified: 
                          SetNewObjectToModified(item.Obj); 
                          break; 
                      case DmoState.Loaded: 
                          SetNewObjectToLoaded(item.Obj); 
                          break; 
                      default: 
                          PCheck.UnknownEnumValue(item.State); 
                          throw new RallevexLibException("Internal error: 995f2137-0d39-4373-885e-e9643062267f"); 
                  } 
              } 
          } 
        }

        /// <summary>
        /// Matches by reference, not by Equals.
        /// </summary>
        private static bool Contains(System.Collections.IEnumerable objects, object item)
        {
            foreach(object obj in objects) 
                if (Object.ReferenceEquals(obj, item)) 
                    return true; 
            return false; 
        }

        private static bool Contains(IEnumerable<DmoCollectionItem> list, object item) 
        { 
            return Contains(list.Select(x=>x.Obj), item); 
        }

        /// <summary>
        /// Despite the parameter name, this is used for items of any state.
        /// </summary>
        private static void AddDmoCollectionItems(ICollection<DmoCollectionItem> list, System.Collections.IEnumerable deletedObjects, DmoState dmoState)
        {
            foreach (object obj in deletedObjects)
            {
                list.Add(new DmoCollectionItem(obj, dmoState));
            }
        }
        #endregion
    }

    [Serializable]
    public class DmoCollection<T> : DmoCollectionBase, IList<T>
    {
        public virtual int Add(T dmo)
        {
            return base.BaseAdd(dmo);
        }

        public virtual void Insert(int newIndex, T dmo)
        {
            base.BaseInsert(newIndex, dmo);
        }

        /// <summary>
        /// Always returns true, whether or not dmo was in the list.
        /// </summary>
        public virtual bool Remove(T dmo)
        {
            base.BaseRemove(dmo);
            return true;
        }

        public int IndexOf(T dmo)
        {
            return base.BaseIndexOf(dmo);
        }

        public bool Contains(T dmo)
        {
            return base.BaseContains(dmo);
        }

        public T this[int index]
        {
            get { return (T) base.BaseGet(index); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Each element is cast to T as it is enumerated.
            return mList.Cast<T>().GetEnumerator();
        }

        T IList<T>.this[int index]
        {
            get { return this[index]; }
            // The old item is marked deleted and the new one new, in its place.
            set
            {
                RemoveAt(index);
                Insert(index, value);
            }
        }

        void ICollection<T>.Add(T item)
        {
            this.Add(item);
        }

        void ICollection<T>.CopyTo(T[] arr, int arrIndex)
        {
            mList.CopyTo(arr, arrIndex);
        }

        bool ICollection<T>.IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Leaves the IBindingList sort state unchanged; the Comparer below casts both elements to
        /// T.
        /// </summary>
        public void Sort(Comparison<T> comparison)
        {
            mList.Sort(new Comparer(comparison));
        }

        private sealed class Comparer : IComparer
        {
            private readonly Comparison<T> mComparison;

            public Comparer(Comparison<T> comparison)
            {
                mComparison = comparison;
            }

            public int Compare(object x, object y)
            {
                return mComparison((T)x, (T)y);
            }
        }
    }
}
