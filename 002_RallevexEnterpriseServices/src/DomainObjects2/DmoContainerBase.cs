/*
 * Tracks the change state of domain objects for one unit of work. It keeps lists of new,
 * explicitly updated and deleted objects and of identities deleted by id, plus a dictionary that
 * maps each loaded object to a snapshot from DmoInfo.Backup. Modified objects are the explicitly
 * updated ones plus loaded objects that DmoInfo.IsModified reports as differing from their
 * snapshot. Moving an object to new, updated or deleted drops its snapshot. AcceptChanges
 * re-snapshots loaded, new and updated objects and empties every pending list, so those objects
 * become the new loaded baseline.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Rallevex.Utils;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    [Serializable]
    public abstract class DmoContainerBase : IDmoContainer
    {
        readonly IList<object> mNewObjects = new LazyList<object, List<object>>();
        readonly IList<object> mUpdateObjects = new LazyList<object, List<object>>();
        readonly IList<object> mDeleteObjects = new LazyList<object, List<object>>();
        readonly IList<IDmoIdentity> mDeleteByIDs = new LazyList<IDmoIdentity, List<IDmoIdentity>>();
        /// <summary>
        /// Not readonly because AcceptChanges replaces the whole dictionary.
        /// </summary>
        private IDictionary<object, object> mDmoHashs = new Dictionary<object, object>();

        internal DmoContainerBase()
        {
        }

        /// <summary>
        /// Compiled only in DEBUG builds, where it fails if the object is already in the new,
        /// update or delete list. Release builds rely on the Contains guards in the callers.
        /// </summary>
        [Conditional("DEBUG")]
        void CheckDuplicateDmo(object dmoObject)
        {
            PCheck.IsNotNullA(dmoObject, "dmoObject");
            PCheck.IsFalse(mNewObjects.Contains(dmoObject) || mUpdateObjects.Contains(dmoObject)
                           || mDeleteObjects.Contains(dmoObject), "对象{0}已经使用AddXXX方法加入到系统中了", dmoObject.GetType().Name);
        }

        protected void AddNew(object dmoObject)
        {
            CheckDuplicateDmo(dmoObject);
            if (!mNewObjects.Contains(dmoObject))
                mNewObjects.Add(dmoObject);
            // Dropping the snapshot means snapshot comparison no longer reports this object as
            // modified; it is reported as new instead.
            mDmoHashs.Remove(dmoObject);
        }

        void AddUpdate(object dmoObject)
        {
            CheckDuplicateDmo(dmoObject);
            if (!mUpdateObjects.Contains(dmoObject))
                mUpdateObjects.Add(dmoObject);
            mDmoHashs.Remove(dmoObject);
        }

        internal void SetNewObjectToModified(object dmoObject)
        {
            // Precondition: the object must currently be in the new list.
            PCheck.Assert(mNewObjects.Contains(dmoObject));
            mNewObjects.Remove(dmoObject);
            AddUpdate(dmoObject);
        }

        internal void SetNewObjectToLoaded(object dmoObject)
        {
            PCheck.Assert(mNewObjects.Contains(dmoObject));
            mNewObjects.Remove(dmoObject);
            doAddLoaded(dmoObject);
        }

        protected void AddDelete(object dmoObject)
        {
            PCheck.IsNotNullA(dmoObject, "dmoObject");
            // An object that was only new has nothing to delete in the database, so it is simply
            // dropped from the new list.
            if (mNewObjects.Contains(dmoObject))
            {
                mNewObjects.Remove(dmoObject);
                return;
            }
            CheckDuplicateDmo(dmoObject);
            if (!mDeleteObjects.Contains(dmoObject))
                mDeleteObjects.Add(dmoObject);
            mDmoHashs.Remove(dmoObject);
        }

        protected virtual void AddLoaded(object dmoObject)
        {
            doAddLoaded(dmoObject);
        }

        void doAddLoaded(object dmoObject)
        {
            CheckDuplicateDmo(dmoObject);
            // Loading the same object twice fails here. The snapshot is taken now, so later edits
            // show up as modified.
            PCheck.IsFalse(mDmoHashs.ContainsKey(dmoObject), "同一个对象({0})被AddLoad了两次", dmoObject.GetType().Name);
            mDmoHashs.Add(dmoObject, GetDmoHash(dmoObject));
        }

        static object GetDmoHash(object dmoObject)
        {
            return DmoInfo.Get(dmoObject).Backup(dmoObject);
        }

        /// <summary>
        /// The query is lazy, so IsModified runs each time the result is enumerated, against the
        /// current values.
        /// </summary>
        IEnumerable<object> GetModifedObjects()
        {
            IEnumerable<object> enumerable = mUpdateObjects;
            IEnumerable<object> loadedObjs = from entry in mDmoHashs
                                             where DmoInfo.Get(entry.Key).IsModified(entry.Key, entry.Value)
                                             select entry.Key;
            return enumerable.Concat(loadedObjs);
        }

        void AcceptChanges()
        {
            // Deleted objects and ids get no snapshot, so they leave tracking entirely.
            IDictionary<object, object> newHashes = new Dictionary<object, object>(mDmoHashs.Count+mNewObjects.Count+mUpdateObjects.Count);
            foreach (KeyValuePair<object, object> entry in mDmoHashs)
                newHashes.Add(entry.Key, GetDmoHash(entry.Key));
            foreach (object obj in mNewObjects)
                newHashes.Add(obj, GetDmoHash(obj));
            foreach(object obj in mUpdateObjects)
                newHashes.Add(obj, GetDmoHash(obj));
            mDmoHashs = newHashes;
            mNewObjects.Clear();
            mUpdateObjects.Clear();
            mDeleteObjects.Clear();
            mDeleteByIDs.Clear();
        }
        
        #region IContainer member
        IEnumerable<IDmoIdentity> IDmoContainer.GetDeletedByIDs()
        {
            return mDeleteByIDs;
        }

        void IDmoContainer.AddNew(object dmoObject)
        {
            AddNew(dmoObject);
        }

        void IDmoContainer.AddUpdate(object dmoObject)
        {
            AddUpdate(dmoObject);
        }

        void IDmoContainer.AddDelete(object dmoObject)
        {
            AddDelete(dmoObject);
        }

        void IDmoContainer.AddDelete(IDmoIdentity id)
        {
            PCheck.IsNotNullA(id, "id");
            // Deletion by id bypasses the object lists and snapshots, and an id that is already
            // listed is ignored.
            if (!mDeleteByIDs.Contains(id))
                mDeleteByIDs.Add(id);
        }

        void IDmoContainer.AddLoaded(object dmoObject)
        {
            AddLoaded(dmoObject);
        }

        System.Collections.IEnumerable IDmoContainer.GetModifedObjects()
        {
            return GetModifedObjects();
        }

        System.Collections.IEnumerable IDmoContainer.GetNewObjects()
        {
            return mNewObjects;
        }

        System.Collections.IEnumerable IDmoContainer.GetDeletedObjects()
        {
            return mDeleteObjects;
        }

        void IDmoContainer.AcceptChanges()
        {
            AcceptChanges();
        }
        #endregion
    }
}
