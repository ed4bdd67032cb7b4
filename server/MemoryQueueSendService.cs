/*
 * Keeps queued messages and their callback types in a locked in-memory list until they are marked
 * sent, and logs application and transport failures as warnings. GetLastRemainMessages returns a
 * copy taken under the lock, so callers can enumerate it while other threads add or remove
 * entries.
 */
using System;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.Messaging;
using Rallevex.Utils;

namespace Rallevex.Server
{
    /// <summary>
    /// Queued messages not sent yet, kept in memory for the run; failures are logged.
    /// </summary>
    internal sealed class MemoryQueueSendService : IQueueSendService
    {
        private static readonly Logger mLog = new Logger("MemoryQueueSendService");
        /// <summary>
        /// The list lives only as long as this object, so pending messages do not survive a
        /// restart.
        /// </summary>
        private readonly List<Tuple<Message, Type>> mRemain = new List<Tuple<Message, Type>>();

        public void SaveQueueMessage(Message msg, Type callbackType)
        {
            lock (mRemain)
            {
                mRemain.Add(Tuple.Create(msg, callbackType));
            }
        }

        public void AppFail(string msgTag, Error error)
        {
            mLog.Warning("[Messaging] " + msgTag + ": " + error);
        }

        public void MarkMessageSent(Message msg)
        {
            lock (mRemain)
            {
                // Every entry holding this message is removed, so a message saved twice is cleared
                // in one call.
                mRemain.RemoveAll(x => x.Item1 == msg);
            }
        }

        public void TransportError(string msgTag, Exception e)
        {
            mLog.Warning("[Messaging] " + msgTag + ": " + e.Message);
        }

        public IEnumerable<Tuple<Message, Type>> GetLastRemainMessages()
        {
            lock (mRemain)
            {
                return mRemain.ToArray();
            }
        }
    }
}
