/*
 * A notification store: Save stores a record, TryGetHead reads the head into an out parameter, and
 * RemoveHead removes it.
 */
using System;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.Notification {
    public interface IDmoNotificationService {
        void Save(NotificationRec rec);
        Boolean TryGetHead(out NotificationRec rec);
        void RemoveHead();
    }
}
