/*
 * An in-memory host store for the bus tests that serves as switch, queue-send and dispatch service
 * in one object. GetQueueSendService returns this same instance for every alias, so all queues
 * share one list of unsent messages, one per-sender table of last received queue message IDs, and
 * one event log. Queue events are logged as strings such as "Sent id", "AppFail tag text" and
 * "TransportError tag", which tests poll. Every read and write of the shared collections locks the
 * instance, so a test thread can take snapshots while other threads report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rallevex.EnterpriseServices.Messaging;

namespace Rallevex.Tests.Messaging
{
    // The host's side of the bus for the tests: one in-memory store that records what the queues report.
    public sealed class MemoryServices : ISwitchService, IQueueSendService, IDispatchService
    {
        private readonly Dictionary<string, string> mLastIDs = new Dictionary<string, string>();
        /// <summary>
        /// Messages saved for queue sending, each with its callback type (which may be null). An
        /// entry stays here until MarkMessageSent removes it.
        /// </summary>
        private readonly List<Tuple<Message, Type>> mRemain = new List<Tuple<Message, Type>>();
        /// <summary>
        /// Public, but readers should use GetEvents, which copies it under the lock.
        /// </summary>
        public readonly List<string> Events = new List<string>();

        public IQueueSendService GetQueueSendService(string alias)
        {
            return this;
        }

        public void SaveQueueMessage(Message msg, Type callbackType)
        {
            lock (this)
            {
                mRemain.Add(Tuple.Create(msg, callbackType));
            }
        }

        public void AppFail(string msgTag, Error error)
        {
            Record("AppFail " + msgTag + " " + error.Message);
        }

        public void MarkMessageSent(Message msg)
        {
            lock (this)
            {
                // Removes every entry with this ID, so a message that was saved twice is cleared
                // in one call.
                mRemain.RemoveAll(x => x.Item1.ID == msg.ID);
            }
            Record("Sent " + msg.ID);
        }

        public void TransportError(string msgTag, Exception e)
        {
            Record("TransportError " + msgTag);
        }

        public IEnumerable<Tuple<Message, Type>> GetLastRemainMessages()
        {
            lock (this)
            {
                // Returns an array copy so callers can enumerate it while other threads keep
                // changing the list.
                return mRemain.ToArray();
            }
        }

        public string GetLastReceivedQueueMessageID(string sender)
        {
            lock (this)
            {
                string id;
                // TryGetValue leaves id null for a sender not seen yet, so null means no queue
                // message has been received from that sender.
                mLastIDs.TryGetValue(sender, out id);
                return id;
            }
        }

        public void UpdateLastReceivedQueueMessageID(string sender, string msgID)
        {
            lock (this)
            {
                // The indexer adds or overwrites, so only the latest ID per sender is kept.
                mLastIDs[sender] = msgID;
            }
        }

        public string[] GetEvents()
        {
            lock (this)
            {
                return Events.ToArray();
            }
        }

        private void Record(string e)
        {
            lock (this)
            {
                Events.Add(e);
            }
        }
    }
}
