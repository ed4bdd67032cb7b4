using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Rallevex.Utils.Threading
{
    /// <summary>
    /// Caps the base scheduler at one task at a time.
    /// </summary>
    public sealed class OrderedTaskScheduler :
        LimitedConcurrencyLevelTaskScheduler
    {
        public OrderedTaskScheduler()
            : base(maxDegreeOfParallelism: 1)
        {
        }
    }

    /// <summary>
    /// Runs each task on the thread that queues it. Nothing is ever held back, so GetScheduledTasks
    /// is always empty.
    /// </summary>
    public sealed class SynchronousTaskScheduler :
        TaskScheduler
    {
        protected override void QueueTask(System.Threading.Tasks.Task task)
        {
            TryExecuteTaskInline(task, taskWasPreviouslyQueued: false);
        }

        protected override bool TryExecuteTaskInline(System.Threading.Tasks.Task task, bool taskWasPreviouslyQueued)
        {
            return TryExecuteTask(task);
        }

        protected override IEnumerable<System.Threading.Tasks.Task> GetScheduledTasks()
        {
            return Enumerable.Empty<System.Threading.Tasks.Task>();
        }
    }
}
