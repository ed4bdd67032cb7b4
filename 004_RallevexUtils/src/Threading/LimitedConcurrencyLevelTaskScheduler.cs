/*
 * Three task schedulers. LimitedConcurrencyLevelTaskScheduler keeps a first-in-first-out list of
 * tasks under a lock and starts a thread-pool worker for each queued task until
 * maxDegreeOfParallelism workers run; each worker takes tasks from the front until the list is
 * empty, then ends. OrderedTaskScheduler sets the limit to one, so tasks run one at a time in
 * queue order. SynchronousTaskScheduler runs each task at once on the thread that queues it and
 * keeps none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Rallevex.Utils.Threading
{
    /// <summary>
    /// Runs queued tasks on thread-pool threads, at most maxDegreeOfParallelism at a time, in the
    /// order they were queued.
    /// </summary>
    public class LimitedConcurrencyLevelTaskScheduler :
        TaskScheduler
    {
        private readonly LinkedList<System.Threading.Tasks.Task> mTasks = new LinkedList<System.Threading.Tasks.Task>();

        private readonly int mMaxDegreeOfParallelism;

        /// <summary>
        /// Workers started and not yet ended; changed only under the lock on mTasks.
        /// </summary>
        private int mRunningWorkers;

        /// <summary>
        /// The field is static and per thread, so it is true on any thread running RunQueuedTasks
        /// of any instance.
        /// </summary>
        [ThreadStatic]
        private static bool mCurrentThreadIsWorking;

        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            if (maxDegreeOfParallelism < 1) throw new ArgumentOutOfRangeException("maxDegreeOfParallelism");
            mMaxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        public sealed override int MaximumConcurrencyLevel
        {
            get { return mMaxDegreeOfParallelism; }
        }

        /// <summary>
        /// True when no task is queued or running: a worker ends only once the queue is empty.
        /// </summary>
        public bool IsIdle
        {
            get
            {
                lock (mTasks)
                {
                    return mRunningWorkers == 0;
                }
            }
        }

        protected sealed override void QueueTask(System.Threading.Tasks.Task task)
        {
            lock (mTasks)
            {
                mTasks.AddLast(task);
                // With a limit of 2, three tasks queued together start two workers, and the third
                // waits for whichever worker frees up first.
                if (mRunningWorkers < mMaxDegreeOfParallelism)
                {
                    ++mRunningWorkers;
                    // UnsafeQueueUserWorkItem does not carry the execution context over to the
                    // worker.
                    ThreadPool.UnsafeQueueUserWorkItem(_ => RunQueuedTasks(), null);
                }
            }
        }

        /// <summary>
        /// A worker takes tasks until the queue is empty, then ends.
        /// </summary>
        private void RunQueuedTasks()
        {
            mCurrentThreadIsWorking = true;
            try
            {
                while (true)
                {
                    System.Threading.Tasks.Task task;
                    lock (mTasks)
                    {
                        if (mTasks.Count == 0)
                        {
                            // The count drops under the same lock QueueTask uses, so a task queued
                            // after this check starts a new worker instead of being left waiting.
                            --mRunningWorkers;
                            break;
                        }
                        task = mTasks.First.Value;
                        mTasks.RemoveFirst();
                    }
                    // Runs outside the lock so other threads can queue or dequeue while a task
                    // executes.
                    TryExecuteTask(task);
                }
            }
            finally
            {
                mCurrentThreadIsWorking = false;
            }
        }

        /// <summary>
        /// Only a worker thread of this scheduler may run a task inline.
        /// </summary>
        protected sealed override bool TryExecuteTaskInline(System.Threading.Tasks.Task task, bool taskWasPreviouslyQueued)
        {
            if (!mCurrentThreadIsWorking) return false;
            // A queued task runs inline only if it can first be removed from the list, so no
            // worker takes it later.
            if (taskWasPreviouslyQueued && !TryDequeue(task)) return false;
            return TryExecuteTask(task);
        }

        protected sealed override bool TryDequeue(System.Threading.Tasks.Task task)
        {
            lock (mTasks)
            {
                return mTasks.Remove(task);
            }
        }

        protected sealed override IEnumerable<System.Threading.Tasks.Task> GetScheduledTasks()
        {
            lock (mTasks)
            {
                // Returns a copy so the caller can enumerate it without holding the lock.
                return mTasks.ToArray();
            }
        }
    }

    public sealed class OrderedTaskScheduler :
        LimitedConcurrencyLevelTaskScheduler
    {
        public OrderedTaskScheduler()
            : base(maxDegreeOfParallelism: 1)
        {
        }
    }

    public sealed class SynchronousTaskScheduler :
        TaskScheduler
    {
        protected override void QueueTask(System.Threading.Tasks.Task task)
        {
            // Runs the task during QueueTask, so its body finishes before the call that started it
            // returns.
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
