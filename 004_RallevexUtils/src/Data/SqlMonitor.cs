/*
 * Tracks SQL statements while they run: callers pair StartExecute with EndExecute around each
 * statement, and the returned record times it. Under a lock on the running set, the monitor keeps
 * the peak count of concurrent statements and a short list of the slowest finished ones, and it
 * logs statements that take 10 seconds or more. StartLog2File can also queue each finished record
 * for a timer that writes it to a file. Logging stops once a queued record started a day or more
 * after logging began.
 */
using Rallevex.Utils.Collections;
using Rallevex.Utils.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using Rallevex.Utils.Timers;

namespace Rallevex.Utils.Data
{
	public sealed class SqlExecutingRec
	{
		public readonly string Sql;

		public readonly DateTime StartTime;
		
		public readonly int ConnectionId;
		
		/// <summary>
		/// Null until EndExecute is called on the record.
		/// </summary>
		public DateTime? EndTime;
		
		private readonly Stopwatch watch = new Stopwatch();
		
		public SqlExecutingRec(int connectionId, string sql)
		{
			Sql = sql;
			ConnectionId = connectionId;
			watch.Start();
			StartTime = DateTime.Now;
		}
		
		public long Elapsed {
			get {
				return watch.ElapsedMilliseconds;
			}
		}
		
		public long ElapsedTicks {
			get {
				return watch.Elapsed.Ticks;
			}
		}
		
		public void EndExecute()
		{
			watch.Stop();
			EndTime = DateTime.Now;
		}
	}

	/// <summary>
	/// 用来监测慢查询，并汇总执行情况。
	/// </summary>
	public static class SqlMonitor
	{
		private static volatile ConcurrentQueue<SqlExecutingRec> notLogged;
		/// <summary>
		/// Drains the queue. On meeting a record that started at least one day after beginTime, it
		/// stops file logging. Each line holds start;sql;end or dash;elapsed ms.
		/// </summary>
		private static readonly RealTimer mTimer=new RealTimer("SqlLog", ()=>{
			SqlExecutingRec rec;
			while(notLogged.TryDequeue(out rec)){
				if (rec.StartTime.AddDays (-1) >= beginTime){
					StopLog2File ();
					return;
				}
				fileLogHandler.OnLog (new LogRecord ("", LogLevel.Info, 
					rec.StartTime + ";" + rec.Sql + ";" + (rec.EndTime.HasValue ? rec.EndTime.ToString () : "-") + ";" + rec.Elapsed));
			}
		}, 1000, 1000 * 10, true);
		
		private static FileLogHandler fileLogHandler;
		private static DateTime beginTime;
		
		public static void StartLog2File(string path)
		{
			 notLogged=new ConcurrentQueue<SqlExecutingRec>();
			 beginTime=DateTime.Now;
			fileLogHandler = new FileLogHandler (path, 500 * 1024 * 1024, 10);
			mTimer.Start ();
		}

		public static void StopLog2File()
		{
			mTimer.Stop ();
			if (fileLogHandler != null) {
				fileLogHandler.Dispose ();
				fileLogHandler = null;	
			}
			notLogged = null;
		}
		
		private static readonly ICollection<SqlExecutingRec> current = new HashSet<SqlExecutingRec>();
		private static readonly Logger logger = new Logger("SqlMonitor");
		private static readonly LinkedList<SqlExecutingRec> mSlowestQueries = new LinkedList<SqlExecutingRec>();

		/// <summary>
		/// Returns a copy so callers can enumerate without holding the lock.
		/// </summary>
		public static IEnumerable<SqlExecutingRec> GetCurrent()
		{
			lock (current) {
				return new List<SqlExecutingRec> (current);
			}
		}

		public static SqlExecutingRec StartExecute(int connectionId, string sql)
		{
			ResetUtil.Add (Reset);
			SqlExecutingRec key = new SqlExecutingRec(connectionId, sql);
			lock (current) {
				current.Add (key);
				UpdateMaxConCurrent ();
			}
			return key;
		}

		private static void UpdateMaxConCurrent()
		{
			if (mMaxConCurrent < current.Count) {
				mMaxConCurrent = current.Count;
			}
		}

		private static void Reset()
		{
			mMaxConCurrent = 0;
			current.Clear ();
			mSlowestQueries.Clear ();
		}

		public static void EndExecute(SqlExecutingRec key)
		{
			// Read once into a local because StopLog2File may null the field at the same time. The
			// record is queued before its own EndExecute, so its file line can show "-" for the
			// end time.
			ConcurrentQueue<SqlExecutingRec> b = notLogged;
			if (b != null) {
				b.Enqueue (key);
			}
			
			lock (current) {
				current.Remove (key);
				key.EndExecute ();
				UpdateSlowestQuery (key);

				long elapsed = key.Elapsed;
				// Example: 12000 ms is logged as Info, 31000 ms as Warning, and anything under
				// 10000 ms is not logged.
				if (elapsed < 10000)
					return;

				if (elapsed > 30000)
					logger.Warning (key.Sql + " execute using " + elapsed + " ms");
				else
					logger.Info (key.Sql + " execute using " + elapsed + " ms");
			}
		}
		
		/// <summary>
		/// Keeps the list ordered slowest first by walking back from the tail and inserting after
		/// the first slower node: [500,300,100] with 200 becomes [500,300,200,100]. Trimming when
		/// the count reaches 15 caps the list at 14 entries.
		/// </summary>
		private static void UpdateSlowestQuery(SqlExecutingRec rec)
		{
			var node = mSlowestQueries.Last;
			if (node == null) {
				mSlowestQueries.AddFirst (rec);
			} else {
				while (node != null) {
					if (rec.Elapsed < node.Value.Elapsed) {
						mSlowestQueries.AddAfter (node, rec);
						
						if (mSlowestQueries.Count == 15)
							mSlowestQueries.RemoveLast ();
						return;
					} else
						node = node.Previous;
				}
				
				mSlowestQueries.AddFirst (rec);
				if (mSlowestQueries.Count == 15)
					mSlowestQueries.RemoveLast ();
			}
		}
		
		private static int mMaxConCurrent;
		
		public static int MaxConCurrent {
			get {
				return mMaxConCurrent;
			}
		}
		
		public static IEnumerable<SqlExecutingRec> SlowestQueries()
		{
			lock (current) {
				return new List<SqlExecutingRec> (mSlowestQueries);
			}
		}
	}
}
