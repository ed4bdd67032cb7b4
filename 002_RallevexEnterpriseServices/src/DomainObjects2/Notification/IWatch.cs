/*
 * An observer that receives a NotificationRec when a change occurs.
 */
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.Notification {
    public interface IWatch {
        void OnChange(NotificationRec notify);
    }
}
