using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DBMaintains
{
	/// <summary>
	/// Runs SqlBulkCopy on one worker thread, holding at most QueueSize readers waiting to be
	/// written.
	/// </summary>
	sealed class SqlBulkCopyTaskQueue : IDisposable
	{
		private readonly SqlBulkCopy mBulkCopy;
		private readonly Thread mThread;
		static readonly Logger mLog = new Logger("SqlBulkCopyDestination");
		private readonly Queue<IDataReader> mQueue;
		private bool mShutDown;
		private Exception mInnerException;
		
		public SqlBulkCopyTaskQueue(SqlConnection con, int batchSize, string tblName)
		{
			mBulkCopy = new SqlBulkCopy(
								con, 
								SqlBulkCopyOptions.KeepIdentity | SqlBulkCopyOptions.TableLock, 
								null)
			{
				DestinationTableName = "[" + tblName + "]",
				BatchSize = batchSize,
				BulkCopyTimeout = 60 * 60	// BulkCopy允许最大运行时间: 1 hour
			};
			
			mQueue = new Queue<IDataReader>(QueueSize);
			// The worker starts immediately and waits for tasks until Join or Dispose sets the shutdown flag.
			mThread = new Thread(Run);
			mThread.Start();
		}

		private void Run()
		{
			IDataReader reader;
			try
			{
				while (GetTask(out reader))
				{
					// The reader is disposed only after a successful write; on an exception the
					// loop ends and later queued readers are taken below, unwritten.
					mBulkCopy.WriteToServer(reader);
					reader.Dispose();
				}
			}
			catch(Exception ex)
			{
				// The error is kept so that Join can rethrow it on the caller's thread.
				mInnerException = ex;
				mLog.Error("error in sqlbulkloader thread: " + ex);
				// Taking the rest frees their slots, so AddTask does not wait forever.
				while (GetTask(out reader))
					reader.Dispose();
			}
		}

		public void AddTask(IDataReader rows)
		{
			// Blocks the producer while four readers are already waiting, which limits memory use.
			QueueLock.WaitOne();
			lock(mQueue)
			{
				mQueue.Enqueue(rows);
				Monitor.Pulse(mQueue);
			}
		}

		/// <summary>
		/// 等待任务队列中的任务执行完毕后返回
		/// </summary>
		public void Join()
		{
			StopWorker();
			mBulkCopy.Close();
			if (mInnerException != null)
			{
				throw mInnerException;
			}
		}

		public void Dispose()
		{
			StopWorker();
			QueueLock.Dispose();
			((IDisposable)mBulkCopy).Dispose();
		}
		
		/// <summary>
		/// Lets the worker write the readers already queued, then waits for it to end.
		/// </summary>
		private void StopWorker()
		{
			lock(mQueue)
			{
				// The flag is set under the lock so the worker cannot miss it between checking the
				// queue and waiting.
				mShutDown = true;
				Monitor.Pulse(mQueue);
			}
			mThread.Join();
		}

		public void MapColumn(int srcIdx, int dstIdx)
		{
			mBulkCopy.ColumnMappings.Add(srcIdx, dstIdx);
		}
		
		/// <summary>
		/// 当1个Queue内放置过多的Row时, SqlBulkCopy的速度会下降.
		/// 主要有2个原因:
		/// 	1) 执行SqlBulkCopy时, 由于需要读入的数据太多, 需要进行GC. 这是在线程中执行的,
		/// 一旦进行GC, 导致所有线程都不能运行.
		/// 	2) 队列增大后, Insert时可能需加载的index页的数量也相应增大.
		/// 
		/// QueueSize被设定为4时, 转储速度较快.
		/// </summary>
		private const int QueueSize = 4;
		
		/// <summary>
		/// 限制一次最多只能有QueueSize个未处理数据的reader被放到队列中.
		/// </summary>
		private readonly Semaphore QueueLock = new Semaphore(QueueSize, QueueSize);

		bool GetTask(out IDataReader reader)
		{
			lock(mQueue)
			{
				while (mQueue.Count == 0)
				{
					if (mShutDown)
					{
						reader = null;
						return false;
					}

					Monitor.Wait(mQueue);
				}
				// A slot is freed as soon as a reader is taken, so the limit counts waiting
				// readers, not the one being written.
				QueueLock.Release();

				reader = mQueue.Dequeue();
				return true;
			}
		}
	};
}
