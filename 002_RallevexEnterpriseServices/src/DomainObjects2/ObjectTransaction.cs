using System;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.DomainObjects2.ObjectTransactions;

namespace Rallevex.EnterpriseServices.DomainObjects2 {
    /// <summary>
    /// In-memory transaction over objects: Add takes a snapshot, Rollback puts every snapshot
    /// back, Commit forgets them.
    /// </summary>
    internal sealed class ObjectTransaction : IObjectTransaction {
        private readonly List<Tuple<object, IObjectRestorer, object>> mBackups = new List<Tuple<object, IObjectRestorer, object>>();

        public void Add(object dmoObject) {
            IObjectRestorer restorer = Factory.Create(dmoObject);
            mBackups.Add(Tuple.Create(dmoObject, restorer, restorer.Backup(dmoObject)));
        }

        public void Commit() {
            mBackups.Clear();
        }

        public void Rollback() {
            foreach (Tuple<object, IObjectRestorer, object> backup in mBackups)
                backup.Item2.Restore(backup.Item1, backup.Item3);
            mBackups.Clear();
        }
    }
}
