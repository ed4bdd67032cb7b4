/*
 * Callbacks for a sent message or a transport error, with a ref flag named ignore.
 */
using System;

namespace Rallevex.EnterpriseServices.Messaging {
    public interface IQueueMessageCallback {
        void OnSent(Message msg);
        void OnTransportError(Message msg, Exception e, ref Boolean ignore);
    }
}
