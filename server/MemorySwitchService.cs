using System.Collections.Generic;
using Rallevex.EnterpriseServices.Messaging;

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
                IQueueSendService queue;
                if (!mQueues.TryGetValue(alias, out queue))
                {
                    queue = new MemoryQueueSendService();
                    mQueues.Add(alias, queue);
                }
                return queue;
            }
        }
    }
}
