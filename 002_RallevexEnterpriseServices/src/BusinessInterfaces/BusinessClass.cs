/*
 * Base class for implementation classes: it fulfils IDmoContext with settable session and
 * object-transaction properties, and AppendMessage adds a line to the current call's message
 * buffer in BIFactory.
 */
using System;
using Rallevex.EnterpriseServices.DomainObjects2;

namespace Rallevex.EnterpriseServices.BusinessInterfaces
{
	public abstract class BusinessClass : IDmoContext
	{
		public IDmoSession Session
		{
			get { return mSession; }
			set { mSession = value; }
		}

		public IObjectTransaction ObjectTransaction
		{
			get { return mObjectTransaction; }
			set { mObjectTransaction = value; }
		}

		private IDmoSession mSession;
		private IObjectTransaction mObjectTransaction;

		protected static void AppendMessage(String msg)
		{
			BIFactory.MsgBuilder.AppendLine(msg);
		}
	}
}
