/*
 * Holds shared tracing switches for SqlUtil, plus the record type for one traced statement.
 * EnablePerfLog is a static flag, and PerfRec gives each thread its own lazily created performance
 * record. SqlUtilTraceRec stores the SQL, connection id and elapsed ticks, with a derived
 * millisecond duration.
 */
using System;
using System.Threading;

namespace Rallevex.Utils.Data {
    /// <summary>
    /// SqlUtil的跟踪器，用于跟踪所有SqlUtil实例相关行为。
    /// </summary>
    public static class SqlUtilTracer {
        static bool mEnablePerfLog;
        
        /// <summary>
        /// 是否开启性能记录，默认值是false，这时 PerfRec 将不被记录。
        /// </summary>
        public static bool EnablePerfLog {
            get { return mEnablePerfLog; }
            // Acts only when the flag goes from false to true: it sets the flag and registers a
            // ResetUtil callback that clears it; setting false, or true again, does nothing.
            set {
                if (!(mEnablePerfLog == value || !value)) {
                    ResetUtil.Add(()=>mEnablePerfLog = false);
                    mEnablePerfLog = true;
                }
            }
        }

        /// <summary>
        /// ThreadLocal gives every thread its own SqlUtilPerfRec, created on the first PerfRec read
        /// on that thread.
        /// </summary>
        static readonly ThreadLocal<SqlUtilPerfRec> mPerfRec = new ThreadLocal<SqlUtilPerfRec>(() => new SqlUtilPerfRec());

        /// <summary>
        /// 性能记录工具，启用方法请引用 `EnablePerfLog'的说明。
        /// </summary>
        public static SqlUtilPerfRec PerfRec { get { return mPerfRec.Value; } }
    }

    /// <summary>
    /// 一条SQL执行的跟踪记录。
    /// </summary>
    public sealed class SqlUtilTraceRec {
        /// <summary>
        /// 实际执行的SQL。
        /// </summary>
        public readonly string Sql;

        /// <summary>
        /// 连接ID。
        /// </summary>
        public readonly int ConnectionId;

        /// <summary>
        /// 消费时间。与执行该语句的硬件性能有关。
        /// </summary>
        public readonly long Ticks;

        /// <summary>
        /// Ticks的毫秒表示。
        /// </summary>
        public readonly int Duration;

        /// <summary>
        /// 初始化跟踪记录的新实例。
        /// </summary>
        public SqlUtilTraceRec(int connId, string sql, long ticks) {
            Sql = sql;
            ConnectionId = connId;
            Ticks = ticks;
            // Truncated to whole milliseconds at 10,000 ticks per millisecond, so 25,000 ticks
            // gives 2.
            Duration = (int)new TimeSpan(ticks).TotalMilliseconds;
        }
    }
}
