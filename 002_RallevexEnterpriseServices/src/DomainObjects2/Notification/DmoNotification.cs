/*
 * Queues table-change notifications and delivers them one at a time on a background scheduler.
 * Init stores the service that persists the records, and SaveNotify saves a record there and
 * schedules NotifyTask on a shared OrderedTaskScheduler. Each task reads the stored head, raises
 * it through DmoInfo, removes it and schedules the next task, so the chain ends when the service
 * has no head. If raising throws, the head stays in place, the chain stops and the error is
 * logged; Continue starts the chain again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rallevex.Utils;
using Rallevex.Utils.Threading;

namespace Rallevex.EnterpriseServices.DomainObjects2.Notification {
    /// <summary>
    /// DmoNotification output a message to each client help client was aware of one change of a table
    /// </summary>
    public static class DmoNotification {
        internal static readonly Logger mLogger = new Logger("DmoNotification");
        private static readonly OrderedTaskScheduler mScheduler = new OrderedTaskScheduler();
        /// <summary>
        /// Public and writable. Init sets it, and the callback registered with ResetUtil clears it.
        /// </summary>
        public static IDmoNotificationService mService;

        public static void WaitAll() {
            // Polls every 20 ms until the scheduler reports idle.
            while (!mScheduler.IsIdle) {
                Thread.Sleep(20);
            }
        }

        public static void Init(IDmoNotificationService service) {
            mService = service;
            // Registers a callback with ResetUtil that sets the service back to null.
            ResetUtil.Add(() => mService = null);
        }

        #region Privates

        internal static void SaveNotify(NotificationRec notify) {
            // Without a service (Init not called) the change has nowhere to go: it is logged and
            // dropped, since the commit it follows has already happened.
            if (Service == null) {
                mLogger.Warning("DmoNotification.Init was not called, a " + notify.OpType + " notification is dropped");
                return;
            }
            Service.Save(notify);
            StartTask();
        }

        private static void Notify(NotificationRec notify) {
            DmoInfo dmoInfo;
            // Insert, update and delete records carry the DMO instance, and LostSync carries its
            // Type. ReSync goes straight to DmoInfo.RaiseReSync, and any other type throws.
            switch (notify.OpType) {
                case OpTypes.Insert:
                case OpTypes.Update:
                case OpTypes.Delete:
                    dmoInfo = DmoInfo.Get(notify.DmoObject);
                    break;
                case OpTypes.LostSync:
                    dmoInfo = DmoInfo.Get((Type)notify.DmoObject);
                    break;
                case OpTypes.ReSync:
                    DmoInfo.RaiseReSync(notify);
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            dmoInfo.RaiseNotification(notify);
        }

        private static void NotifyTask() {
            NotificationRec notify;
            if (Service.TryGetHead(out notify)) {
                Notify(notify);
                // The head is removed only after Notify returns, so a record whose delivery throws
                // stays first in line for the next Continue.
                Service.RemoveHead();
                StartTask();
            }
        }

        private static void StartTask() {
            var task = Task.Factory.StartNew(NotifyTask,
                CancellationToken.None,
                TaskCreationOptions.None,
                mScheduler);
            // Only a faulted task reaches OnWatchError, which logs the whole exception.
            task.ContinueWith(OnWatchError, TaskContinuationOptions.OnlyOnFaulted);
        }

        private static void OnWatchError(Task task) {
            mLogger.Error(task.Exception.ToString());
        }

        private static IDmoNotificationService Service {
            get {
                return mService;
            }
        }

        #endregion

        #region ExportReadable Apis

        /// <summary>
        /// Continue notifications
        /// </summary>
        public static void Continue() {
            StartTask();
        }

        /// <summary>
        /// ReSync notifications
        /// </summary>
        /// <param name="key">reload key</param>
        public static void ReSync(string key) {
            // The key travels in the DmoObject slot with a default timestamp and is stored and
            // queued like any other record.
            SaveNotify(new NotificationRec(OpTypes.ReSync, key, default(DateTime)));
        }

        #endregion
    }

}
