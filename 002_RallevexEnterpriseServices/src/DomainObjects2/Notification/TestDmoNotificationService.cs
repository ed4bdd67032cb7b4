/*
 * Keeps notification records in an in-memory queue, oldest first. Save adds a record at the tail,
 * TryGetHead reads the oldest without removing it, and RemoveHead drops it, each while holding a
 * lock on the queue.
 */
using System;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.DomainObjects2.Notification
{
	public sealed class TestDmoNotificationService : IDmoNotificationService
	{
		private readonly Queue<NotificationRec> mRecs = new Queue<NotificationRec>();

		public void Save(NotificationRec rec)
		{
			lock (mRecs) {
				mRecs.Enqueue(rec);
			}
		}

		/// <summary>
		/// On an empty queue Peek throws InvalidOperationException, which is turned into false with
		/// a null record.
		/// </summary>
		public bool TryGetHead(out NotificationRec rec)
		{
			try {
				lock (mRecs) {
					rec = mRecs.Peek();
				}
				return true;
			}
			catch (InvalidOperationException) {
				rec = null;
				return false;
			}
		}

		public void RemoveHead()
		{
			lock (mRecs) {
				mRecs.Dequeue();
			}
		}
	}
}
