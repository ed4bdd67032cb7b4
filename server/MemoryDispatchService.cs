using System.Collections.Generic;
using Rallevex.EnterpriseServices.Messaging;

namespace Rallevex.Server
{
    /// <summary>
    /// The last queued message ID received from each sender, kept in memory for the run.
    /// </summary>
    internal sealed class MemoryDispatchService : IDispatchService
    {
        private readonly Dictionary<string, string> mLastIDs = new Dictionary<string, string>();

        public string GetLastReceivedQueueMessageID(string sender)
        {
            lock (mLastIDs)
            {
                string id;
                mLastIDs.TryGetValue(sender ?? "", out id);
                return id;
            }
        }

        public void UpdateLastReceivedQueueMessageID(string sender, string msgID)
        {
            lock (mLastIDs)
            {
                mLastIDs[sender ?? ""] = msgID;
            }
        }
    }
}
