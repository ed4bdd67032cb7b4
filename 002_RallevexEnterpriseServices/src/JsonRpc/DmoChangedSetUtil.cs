/*
 * Detects changes to a domain object in two steps. Call Backup before the edits and keep its
 * result. Then call Compare with that result and the edited object to get a dictionary of changes.
 * Both steps use the DmoInfo found for the object.
 */
using System.Collections.Generic;
using Rallevex.EnterpriseServices.DomainObjects2;

namespace Rallevex.EnterpriseServices.JsonRpc {
    public static class DmoChangedSetUtil {
        public static object Backup(object dmoObject) {
            var info = DmoInfo.Get(dmoObject);
            return info.Backup(dmoObject);
        }
        public static Dictionary<string, object> Compare(object backup, object dmoObject) {
            var info = DmoInfo.Get(dmoObject);
            // The arguments are passed to GetChangeSet in the reverse order: the live object comes
            // first, then the backup.
            return info.GetChangeSet(dmoObject, backup);
        }
    }
}
