/*
 * Hands out one MemoryQueueSendService per alias and creates it on first request under a lock, so
 * repeated calls with the same alias share one pending-message list.
 */
using System.Collections.Generic;
using Rallevex.EnterpriseServices.Messaging;
using Rallevex.Utils.Collections;

namespace Rallevex.Server
{
    /// <summary>
    /// One in-memory send queue store per alias.
    /// </summary>
    internal sealed class MemorySwitchService : ISwitchService
    {
        private readonly Dictionary<string, IQueueSendService> mQueues = new Dictionary<string, IQueueSendService>();

        public IQueueSendService GetQueueSendService(string alias)
        {
            lock (mQueues)
            {
                return mQueues.GetOrAdd(alias, x => new MemoryQueueSendService());
            }
        }
    }
}
