/*
 * Runs callbacks on thread-pool timers: RealTimer repeats one action, and the static Delay
 * functions run an action once after a wait. RealTimer uses a one-shot timer that its own callback
 * re-arms after each run, so runs never overlap and Stop works through mIsStopped. Pending delays
 * sit in the shared mDelays list, locked on the list itself. A slot is nulled when its delay runs
 * or is aborted and is refilled by a later Delay, while callers refer to delays by Id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Rallevex.Utils.Timers
{
    internal sealed class RealTimer : ITimer, IDisposable
    {
        private readonly string mName;
        private readonly Timer mTimer;
        private readonly int mInterval;
        private int mCurInterval;
        private volatile bool mIsStopped;
        static readonly Logger mLog = new Logger("RealTimer");

        /// <summary>
        /// first is the wait before the first run after the first Start, interval the wait between
        /// later runs. With initialStop the timer stays idle until Start is called.
        /// </summary>
        public RealTimer(string name, Action func, int first, int interval, bool initialStop)
        {
            mName = name;
            mTimer = new Timer(x =>
            {
                var watch = Stopwatch.StartNew();
                mLog.Debug(mName + " wake");
                try
                {
                    func();
                }
                catch (Exception ex)
                {
                    mLog.Error(mName + " " + ex);
                }
                finally
                {
                    // Re-arms only while not stopped, and subtracts the time func took so that
                    // runs start about mInterval apart. With interval 1000 and a 300 ms run the
                    // next wait is 700, and a run longer than the interval gives 0 and fires at
                    // once. The catch covers Dispose having been called while func ran.
                    if (!mIsStopped)
                    {
                        watch.Stop();
                        try
                        {
                            DoStart(watch.ElapsedMilliseconds);
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                    }
                }
            });
            mInterval = interval;
            mCurInterval = first;
            if (!initialStop)
            {
                Start();
            }
        }

        public void Start()
        {
            // DoStart reads mCurInterval before it is overwritten, so the first Start waits first
            // and every later Start or re-arm waits mInterval.
            DoStart(0);
            mCurInterval = mInterval;
            mIsStopped = false;
        }

        private void DoStart(long elapsedMilliseconds)
        {
            mTimer.Change(Math.Max(mCurInterval - elapsedMilliseconds, 0), -1);
        }

        public void Stop()
        {
            mTimer.Change(-1, -1);
            // The flag keeps a callback that is already running from re-arming the timer in its
            // finally block.
            mIsStopped = true;
        }

        public void Dispose()
        {
            mTimer.Dispose();
        }

        static readonly List<DelayTimer> mDelays = new List<DelayTimer>();
        static int mLastDelayId;

        sealed class DelayTimer
        {
            // The id Delay returns: a slot of mDelays is reused once its delay has run, an id is not.
            public readonly int Id = Interlocked.Increment(ref mLastDelayId);
            readonly string mName;
            readonly Action mFunc;
            readonly bool mDisableLog;
            readonly Timer mTimer;

            /// <summary>
            /// The Timer is built without a due time and armed only after the fields that Run reads
            /// are set. Period -1 makes it fire once.
            /// </summary>
            public DelayTimer(string name, Action func, int delay, bool disableLog)
            {
                PCheck.Assert(delay >= 0);
                mName = name;
                mFunc = func;
                mDisableLog = disableLog;
                mTimer = new Timer(Run);
                mTimer.Change(delay, -1);
            }

            void Run(object a)
            {
                try
                {
                    RealTimer.RunDelay(mName, mFunc, mDisableLog);
                }
                finally
                {
                    // Clears its own slot, found by reference, so Delay can reuse it. If
                    // AbortDelay already cleared the slot, IndexOf finds nothing and the list is
                    // unchanged.
                    mTimer.Dispose();
                    lock (mDelays)
                    {
                        var idx = mDelays.IndexOf(this);
                        if (idx >= 0)
                            mDelays[idx] = null;
                    }
                }
            }

            public void Abort()
            {
                mTimer.Change(-1, -1);
                mTimer.Dispose();
            }
        }

        public static int Delay(string name, Action func, int delay, bool disableLog)
        {
            // A zero delay queues func on the thread pool without a DelayTimer and returns
            // int.MaxValue instead of an id from the counter.
            if (delay == 0)
            {
                StartRightNow(name, func, disableLog);
                return int.MaxValue;
            }
            else
            {
                var timer = new DelayTimer(name, func, delay, disableLog);
                lock (mDelays)
                {
                    // The first null slot is reused, so the list grows only while every slot holds
                    // a pending delay.
                    var idx = mDelays.FindIndex(x => x == null);
                    if (idx == -1)
                    {
                        mDelays.Add(timer);
                        idx = mDelays.Count - 1;
                    }
                    else
                    {
                        mDelays[idx] = timer;
                    }
                    return timer.Id;
                }
            }
        }

        static void StartRightNow(string name, Action func, bool disableLog)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(a => RealTimer.RunDelay(name, func, disableLog));
        }

        public static void AbortDelay(int delayId)
        {
            lock (mDelays)
            {
                try
                {
                    // An unknown or finished id gives -1, and indexing with -1 throws
                    // ArgumentOutOfRangeException, which the catch ignores.
                    var idx = mDelays.FindIndex(x => x != null && x.Id == delayId);
                    var timer = mDelays[idx];
                    if (timer != null)
                    {
                        timer.Abort();
                        mDelays[idx] = null;
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                }
            }
        }

        static void RunDelay(string name, Action func, bool disableLog)
        {
            try
            {
                // With disableLog set, neither the start and end lines nor an error from func is
                // logged, though the exception is still caught.
                if (!disableLog)
                    mLog.Debug("Start delay function " + name);
                func();
                if (!disableLog)
                    mLog.Debug("End delay function " + name);
            }
            catch (Exception ex)
            {
                if (!disableLog)
                    mLog.Error("Delay function " + name + " error:\n" + ex);
            }
        }
    }
}
