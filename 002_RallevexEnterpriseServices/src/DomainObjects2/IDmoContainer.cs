/*
 * Tracks domain objects by kind of change: new, updated, deleted by object or by identity, and
 * loaded. It lists them back by kind and offers AcceptChanges.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.DomainObjects2 {
    public interface IDmoContainer {
        void AddDelete(Object dmoObject);
        void AddDelete(IDmoIdentity id);
        void AddUpdate(Object dmoObject);
        void AddNew(Object dmoObject);
        void AddLoaded(Object dmoObject);

        IEnumerable GetNewObjects();
        IEnumerable GetDeletedObjects();
        /// <summary>
        /// Deletes registered by identity alone come back here, separately from GetDeletedObjects.
        /// </summary>
        IEnumerable<IDmoIdentity> GetDeletedByIDs();

        void AcceptChanges();

        /// <summary>
        /// 返回Loaded和New的对象
        /// </summary>
        IEnumerable GetModifedObjects();
    }
}
