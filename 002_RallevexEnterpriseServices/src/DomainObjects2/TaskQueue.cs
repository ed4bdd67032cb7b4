/*
 * Holds pending DMO tasks in two FIFO queues, one for normal and one for lowest priority, each
 * created only when first used. Execute drains the normal queue and then the lowest one. A normal
 * task added by a normal task still runs in the same call, but one added while lowest tasks run
 * stays queued for the next Execute.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2
{
    using System.Collections.Generic;
    using Rallevex.Utils;

    internal sealed class TaskQueue
    {
        private Queue<IDmoTask> mQueue;
        private Queue<IDmoTask> mLastQueue;
        private Queue<IDmoTask> Queue
        {
            get
            {
                return mQueue ?? (mQueue = new Queue<IDmoTask>());
            }
        }
        private Queue<IDmoTask> LastQueue
        {
            get
            {
                return mLastQueue ?? (mLastQueue = new Queue<IDmoTask>());
            }
        }

        public bool IsEmpty
        {
            get
            {
                // Null queues count as empty, so checking emptiness never creates them.
                return GetIsEmpty(mQueue) && GetIsEmpty(mLastQueue);
            }
        }

        private static bool GetIsEmpty(Queue<IDmoTask> queue)
        {
            return queue == null || queue.Count == 0;
        }

        public void Enqueue(IDmoTask task, TaskPriority priority = TaskPriority.Normal)
        {
            switch (priority)
            {
                case TaskPriority.Normal:
                    Queue.Enqueue(task);
                    break;

                case TaskPriority.Lowest:
                    LastQueue.Enqueue(task);
                    break;

                // Any other priority fails here, and the throw after it stops the method either
                // way.
                default:
                    PCheck.UnknownEnumValue(priority);
                    throw new RallevexLibException("Internal error: e5377d05-0229-4a49-8611-694de3b348c9");
            }
        }

        private static void ExecuteQueue(IDmoSessionService session, Queue<IDmoTask> queue)
        {
            if (queue == null) return;
            // Loops on Count rather than a snapshot, so tasks enqueued during execution also run.
            // Each task is dequeued before it executes, so if it throws, the tasks behind it stay
            // queued.
            while (queue.Count != 0)
                queue.Dequeue().Execute(session);
        }

        public void Execute(IDmoSessionService session)
        {
            ExecuteQueue(session, mQueue);
            ExecuteQueue(session, mLastQueue);
        }
    }
}
