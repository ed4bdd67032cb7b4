/*
 * Adapts a set of optional delegates to the IDFCollectionEditor interface for items of type T, so
 * a caller can describe a collection's data and per-item permissions without writing a class.
 * GetData calls the constructor's function on every call. Each permission check returns false
 * until its delegate is assigned, and otherwise casts the untyped item to T before calling it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.DataForm
{
    public class DFCollectionEditor<T> : IDFCollectionEditor
    {
        private Type mDmoType;
        public DFCollectionEditor(Func<IList> getDataFunc)
        {
            mDmoType = typeof(T);
            GetDataFunc = getDataFunc;
        }
        private Func<IList> GetDataFunc { get; set; }
        public Func<bool> AllowDeletionFunc { private get; set; }
        public bool AllowDeletion
        {
            get
            {
                if (AllowDeletionFunc == null) return false;
                return AllowDeletionFunc();
            }
        }
        public Func<T, bool> CanDeleteFunc { private get; set; }
        public bool CanDelete(object obj)
        {
            if (CanDeleteFunc == null) return false;
            // Casting an item that is not a T throws InvalidCastException; CanSelect and
            // IsEditable cast the same way.
            return CanDeleteFunc((T)obj);
        }
        public Func<T, bool> CanSelectFunc { private get; set; }
        public bool CanSelect(object obj)
        {
            if (CanSelectFunc == null) return false;
            return CanSelectFunc((T)obj);
        }
        public Type DFClass
        {
            get
            {   
                return mDmoType;
            }
        }
        public IList GetData()
        {
            return GetDataFunc();
        }
        public Func<IDFField, T, bool> IsEditableFunc { get; set; }
        public bool IsEditable(IDFField dfFieldInfo, object obj)
        {
            if (IsEditableFunc == null) return false;
            return IsEditableFunc(dfFieldInfo, (T)obj);
        }
    }
}
