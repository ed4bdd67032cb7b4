/*
 * Wraps an enumerator so the given lock is held from construction until Dispose, keeping other
 * Monitor users of that lock out for the whole enumeration. Monitor requires the thread that
 * constructs it to be the one that disposes it.
 */
namespace Rallevex.Utils.Collections
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Threading;

	[SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly")]
	internal sealed class ThreadSafeEnumerator<T> : IEnumerator<T>, IDisposable, IEnumerator
	{
		private readonly object mLocker;

		private readonly IEnumerator<T> mInner;

		public ThreadSafeEnumerator(object locker, IEnumerator<T> inner)
		{
			// The lock is taken before the fields are set, and only Dispose releases it.
			Monitor.Enter(locker);
			this.mLocker = locker;
			this.mInner = inner;
		}

		public T Current
		{
			get
			{
				return this.mInner.Current;
			}
		}

		public void Dispose()
		{
			this.mInner.Dispose();
			Monitor.Exit(this.mLocker);
		}

		object IEnumerator.Current
		{
			get
			{
				return ((IEnumerator)this.mInner).Current;
			}
		}

		public bool MoveNext()
		{
			return this.mInner.MoveNext();
		}

		public void Reset()
		{
			this.mInner.Reset();
		}
	}
}
