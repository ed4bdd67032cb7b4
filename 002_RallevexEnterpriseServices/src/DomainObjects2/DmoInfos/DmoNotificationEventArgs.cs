/*
 * Event arguments that carry one NotificationRec, which is fixed at construction.
 */
using System;
using Rallevex.EnterpriseServices.DomainObjects2.Notification;

namespace Rallevex.EnterpriseServices.DomainObjects2.DmoInfos
{
    public sealed class DmoNotificationEventArgs: EventArgs
    {
        private readonly NotificationRec mNotificationRec;

        public DmoNotificationEventArgs(NotificationRec notificationRec)
        {
            mNotificationRec = notificationRec;
        }

        public NotificationRec NotificationRec
        {
            get { return mNotificationRec; }
        }
    }
}
