/*
 * Outgoing message queue. It saves messages with a callback type and marks them sent. It records
 * app failures or transport errors by message tag, and returns the messages that remain.
 */
using System;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.Messaging {
    public interface IQueueSendService {
        void SaveQueueMessage(Message msg, Type callbackType);
        void AppFail(string msgTag, Error error);
        void MarkMessageSent(Message msg);
        void TransportError(string msgTag, Exception e);
        IEnumerable<Tuple<Message, Type>> GetLastRemainMessages();
    }
}
