/*
 * A record, fixed once built, of one operation on a domain object: the operation type, the object
 * itself and the time it happened.
 */
using System;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.Notification
{
	public sealed class NotificationRec
	{
		private readonly DateTime mWhen;
		private readonly OpTypes mOpType;
		private readonly object mDmoObject;

		public NotificationRec(
				OpTypes optype,
				object dmoObject,
				DateTime when = default(DateTime))
		{
			// A default DateTime, which is also the value when the argument is left out, is
			// replaced by DateTimeService.Now.
			mWhen = when == default(DateTime) ? DateTimeService.Now : when;
			mOpType = optype;
			mDmoObject = dmoObject;
		}

		public DateTime When
		{
			get { return mWhen; }
		}

		public OpTypes OpType
		{
			get { return mOpType; }
		}

		public object DmoObject
		{
			get { return mDmoObject; }
		}
	}
}
