using System;
using System.Data;
using Rallevex.EnterpriseServices.DomainObjects2;

namespace Rallevex.EnterpriseServices.BusinessInterfaces
{
	/// <summary>
	/// Represent a transaction context.
	/// </summary>
	/// This class is thread unsafe.
	/// <example>
	/// 	<code>
	/// using(TransactionContext tran=new TransactionContext())
	/// {
	/// 	//do something with database here
	/// 	DBAction();
	/// 	//you need to invoke tran.Commit() to save your work or it will automatlly rollback
	/// 	tran.Commit();
	/// }
	/// </code>
	/// </example>
	public class TransactionContext : IDmoContext, IDisposable
	{
		private readonly IDmoSessionWithTransaction mSession;
		
		/// <summary>
		/// Initialize a instance with a certain session.
		/// </summary>
		/// <param name="session">the session</param>
		public TransactionContext(IDmoSessionWithTransaction session)
		{
			// The session is stored unchecked and must be non-null for Commit and Dispose. The
			// parameterless constructor supplies a new read-committed session.
			this.mSession = session;
		}
		
		/// <summary>
		/// Initialize a instance with the default settings.
		/// </summary>
		public TransactionContext():this(Dmo.NewSession(0,SessionBehaviors.None,IsolationLevel.ReadCommitted))
		{
			
		}
		
		#region IDmoContext Members

		public IDmoSessionWithTransaction Session
		{
			get { return this.mSession;}
		}
		
		#endregion
		
		/// <summary>
		/// Commit this session.
		/// </summary>
		public void Commit()
		{
			this.Session.Commit();
		}

		#region IDmoSession Members

		IDmoSession IDmoContext.Session
		{
			get { return this.mSession; }
		}

		#endregion
		
		#region IDisposable Members

		/// <summary>
		/// Disposes the session even when the caller supplied it, so the context takes ownership.
		/// </summary>
		public void Dispose()
		{
			((IDisposable)this.Session).Dispose();
		}
		#endregion

	}
}
