/*
 * Wraps insert, update and delete factories so that each task they produce first runs the inner
 * task and then reports the operation to the session through NotifyInsert, NotifyUpdate or
 * NotifyDelete. Each factory wraps the inner factory's task in a private decorator, which takes
 * the DMO object from that inner task. The notification is sent only after the inner Execute
 * returns, so an exception from it leaves the operation unreported.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks

{


	internal sealed class NotificationDeleteFactory : Decorate<IDmoDeleterFactory>, IDmoDeleterFactory
	{
		public NotificationDeleteFactory(IDmoDeleterFactory inner)
			: base(inner)
		{
		}

		public IDeleteTask CreateDeleter(object dmoObject)
		{
			return new Deleter(Inner.CreateDeleter(dmoObject));
		}

		/// <summary>
		/// Built on DeleterTaskDecorate, so wrapping does not hide the inner delete's RowAffetcted
		/// count.
		/// </summary>
		private sealed class Deleter : DeleterTaskDecorate, IDeleteTask
		{
			public Deleter(IDeleteTask innerDeleter)
				: base(innerDeleter)
			{
			}

			public void Execute(IDmoSessionService session)
			{
				Inner.Execute(session);
				session.NotifyDelete(DmoObject);
			}
		}
	}

	internal sealed class NotificationInsertFactory : Decorate<IDmoInserterFactory>, IDmoInserterFactory
	{
		public NotificationInsertFactory(IDmoInserterFactory baseFactory)
			: base(baseFactory)
		{

		}

		public IDmoObjectTask CreateInserter(object dmoObject)
		{
			return new Inserter(Inner.CreateInserter(dmoObject));
		}

		private sealed class Inserter : ObjectTaskDecorate<IDmoObjectTask>, IDmoObjectTask
		{
			public Inserter(IDmoObjectTask innerInserter) : base(innerInserter)
			{
			}

			public void Execute(IDmoSessionService session)
			{
				Inner.Execute(session);
				session.NotifyInsert(DmoObject);
			}
		}
	}

	internal sealed class NotificationUpdateFactory : Decorate<IDmoUpdaterFactory>, IDmoUpdaterFactory
	{
		public NotificationUpdateFactory(IDmoUpdaterFactory inner)
			: base(inner)
		{
		}

		public IDmoObjectTask CreateUpdater(object dmoObject)
		{
			return new Updater(Inner.CreateUpdater(dmoObject));
		}

		private sealed class Updater : ObjectTaskDecorate<IDmoObjectTask>, IDmoObjectTask
		{
			public Updater(IDmoObjectTask innertUpdater) : base(innertUpdater)
			{
			}

			public void Execute(IDmoSessionService session)
			{
				Inner.Execute(session);
				session.NotifyUpdate(DmoObject);
			}
		}
	}
}
