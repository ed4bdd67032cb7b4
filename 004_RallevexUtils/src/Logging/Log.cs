/*
 * Gathers formatted log records from any thread into a concurrent queue and writes them to one
 * handler in batches from timer callbacks. New formats and enqueues a record, or counts it as lost
 * once 500 are waiting, then StartAsyncLog schedules a drain: at once when 10 or more wait,
 * otherwise after one second. TryDrain writes the whole queue, reports losses and flushes.
 * mInTimer is a 0/1 flag taken with CompareExchange, so scheduling and draining never run at the
 * same time; a caller that fails to take it just returns. Nothing is recorded until Init sets a
 * formatter.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Rallevex.Utils.Timers;

namespace Rallevex.Utils.Logging
{
    public static class Log
    {
        private static readonly ConcurrentQueue<LogRecord> mQueue = new ConcurrentQueue<LogRecord>();

        private static int mLogsLost;

        /// <summary>
        /// Holds the pending delay's id, or NO_TIMER when none is pending, IMMEDIATE_TIMER after an
        /// immediate drain was asked for, or LOCK_ID while a one-second delay is being set up.
        /// </summary>
        private static int mAsyncLogDelayId = -1;

        private const int IMMEDIATE_TIMER = -2;
        
        private const int LOCK_ID = -3;

        private const int NO_TIMER = -1;

        private static int mInTimer;
        private static ILogHandler mHandler = new EmptyHandler();
        private static ILogFormatter mFormatter;

        private const string TIMER_NAME = "LogSystem";

        public static void New(string module, LogLevel level, string message)
        {
            if (mFormatter != null)
            {
                message = mFormatter.OnLog(module, level, message);
                LogRecord rec = new LogRecord(module, level, message);
                // The count check and the enqueue are separate steps, so concurrent callers can
                // push the queue a little past 500.
                if (mQueue.Count >= 500)
                {
                    Interlocked.Increment(ref mLogsLost);
                }
                else
                {
                    mQueue.Enqueue(rec);
                }

                StartAsyncLog();
            }
        }

        private static void StartAsyncLog()
        {
            if (Interlocked.CompareExchange(ref mInTimer, 1, 0) == 0)
            {
                try
                {
                    // A backlog of 10 or more aborts any pending one-second delay and asks for an
                    // immediate run; with fewer, a delay is created only when none is pending,
                    // since the CompareExchange swaps NO_TIMER for LOCK_ID.
                    if (mQueue.Count >= 10)
                    {
                        if (mAsyncLogDelayId >= 0)
                        {
                            TimerUtil.AbortDelay(mAsyncLogDelayId);
                        }

                        mAsyncLogDelayId = IMMEDIATE_TIMER;
                        TimerUtil.Delay(TIMER_NAME, OnTimer);
                    }
                    else if (Interlocked.CompareExchange(ref mAsyncLogDelayId, LOCK_ID, NO_TIMER) == NO_TIMER)
                    {
                        mAsyncLogDelayId = TimerUtil.Delay(TIMER_NAME, OnTimer, 1000);
                    }
                }
                finally
                {
                    PCheck.Assert(mInTimer == 1);
                    mInTimer = 0;
                }
            }
        }

        private static bool TryDrain()
        {
            if (Interlocked.CompareExchange(ref mInTimer, 1, 0) == 0)
            {
                try
                {
                    int dequeued = 0;
                    LogRecord record;
                    while (mQueue.TryDequeue(out record))
                    {
                        ++dequeued;
                        DoLog(record);
                    }

                    // Losses are reported once per drain as a single Warning record, so 37 drops
                    // become "Too many logs, 37 logs lost.".
                    int lost = Interlocked.Exchange(ref mLogsLost, 0);
                    if (lost != 0)
                    {
                        ++dequeued;
                        DoLog(new LogRecord(TIMER_NAME, LogLevel.Warning, "Too many logs, " + lost + " logs lost."));
                    }

                    if (dequeued != 0)
                    {
                        DoFlush();
                    }

                    // Back to NO_TIMER so the next New can schedule a fresh delay.
                    mAsyncLogDelayId = NO_TIMER;
                }
                finally
                {
                    PCheck.Assert(mInTimer == 1);
                    mInTimer = 0;
                }

                return true;
            }

            return false;
        }

        private static void OnTimer()
        {
            if (!TryDrain())
            {
                // mInTimer is taken by a concurrent caller; drain again one second later.
                mAsyncLogDelayId = TimerUtil.Delay(TIMER_NAME, OnTimer, 1000);
            }
        }

        private static void DoFlush()
        {
            try
            {
                mHandler.Flush();
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Handler exceptions are swallowed so one failing record does not stop the rest of the
        /// batch from being written.
        /// </summary>
        private static void DoLog(LogRecord rec)
        {
            try
            {
                Handler.OnLog(rec);
            }
            catch
            {
                // ignore
            }
        }

        private static ILogHandler Handler { get { return mHandler; } }

        public static void Init(ILogHandler handler)
        {
            Init(new DefaultLogFormatter(), handler);
        }

        /// <summary>
        /// Both arguments must be non-null; Init also hooks ShutDown to AppDomain unload and
        /// registers Reset with ResetUtil.
        /// </summary>
        public static void Init(ILogFormatter formatter, ILogHandler handler)
        {
            PCheck.IsNotNullA(formatter, "formatter");
            PCheck.IsNotNullA(handler, "handler");

            mFormatter = formatter;
            mHandler = handler;
            AppDomain.CurrentDomain.DomainUnload += DomainUnload;
            ResetUtil.Add(Reset);
        }

        private static void DomainUnload(object sender, EventArgs e)
        {
            ShutDown();
        }

        public static void ShutDown()
        {
            // Spins until a drain takes the flag, so the queued records are written before the
            // handler is disposed and replaced.
            SpinWait.SpinUntil(TryDrain);

            mHandler.Dispose();
            mHandler = new EmptyHandler();
            mFormatter = null;
        }

        /// <summary>
        /// Unlike ShutDown, discards queued records without writing them.
        /// </summary>
        internal static void Reset()
        {
            LogRecord record;
            while (mQueue.TryDequeue(out record))
            {
                // flush queue
            }

            mLogsLost = 0;
            mAsyncLogDelayId = NO_TIMER;

            AppDomain.CurrentDomain.DomainUnload -= DomainUnload;
            if (mHandler != null)
                mHandler.Dispose();

            mHandler = new EmptyHandler();
            mFormatter = null;
        }
    }
}
