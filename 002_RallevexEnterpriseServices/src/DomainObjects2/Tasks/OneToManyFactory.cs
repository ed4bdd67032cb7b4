/*
 * Wraps the insert, update, delete and delete-by-id factories so that work on an owner object also
 * covers its one-to-many detail lists. Each Create method takes the task from the matching inner
 * factory and wraps it in a private task. That task runs the inner task and then queues more work
 * on the session through AddTask. The queued work is foreign-key updaters with detail inserters or
 * updaters, or SQL deletes of the detail rows, plus an after-commit task for each list. The owner
 * class's DmoInfo is looked up on first use and kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rallevex.EnterpriseServices.DomainObjects2.DmoInfos;
using Rallevex.Utils;
using Rallevex.Utils.TypeDescs;
using lib = Rallevex.EnterpriseServices;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks

{
	internal sealed class OneToManyFactory : IDmoUpdaterFactory, IDmoInserterFactory, IDmoDeleterFactory, IDmoDeleterByIDFactory
	{
		private readonly ITypeDesc mDmoClass;
		private readonly IDmoInserterFactory mInnerInsert;
		private readonly IDmoUpdaterFactory mInnerUpdate;
		private readonly IDmoDeleterFactory mInnerDelete;
		private readonly IDmoDeleterByIDFactory mInnerDeleteByID;
		/// <summary>
		/// Filled by the DmoInfo property the first time a task is created, not in the constructor.
		/// </summary>
		private DmoInfo mDmoInfo;

		public OneToManyFactory(
				ITypeDesc dmoClass,
				IDmoInserterFactory innerInsert,
				IDmoUpdaterFactory innerUpdate,
				IDmoDeleterFactory innerDelete,
				IDmoDeleterByIDFactory innerDeleteByID)
		{
			mDmoClass = dmoClass;
			mInnerInsert = innerInsert;
			mInnerUpdate = innerUpdate;
			mInnerDelete = innerDelete;
			mInnerDeleteByID = innerDeleteByID;
		}

		public IDmoObjectTask CreateUpdater(object dmoObject)
		{
			var task = mInnerUpdate.CreateUpdater(dmoObject);
			return new Updater(task, DmoInfo);
		}

		public IDmoObjectTask CreateInserter(object dmoObject)
		{
			var task = mInnerInsert.CreateInserter(dmoObject);
			return new Inserter(task, DmoInfo);
		}

		public IDeleteTask CreateDeleter(object dmoObject)
		{
			var task = mInnerDelete.CreateDeleter(dmoObject);
			return new Deleter(task, DmoInfo);
		}

		/// <summary>
		/// A delete by id has no object to read details from, so DeleterByID loads the object
		/// first.
		/// </summary>
		public IDmoTask CreateDeleter(IDmoIdentity id)
		{
			return new DeleterByID(mInnerDeleteByID.CreateDeleter(id), DmoInfo, id);
		}

		private DmoInfo DmoInfo
		{
			get
			{
				return mDmoInfo ?? (mDmoInfo = DmoInfo.Get(mDmoClass));
			}
		}

		private sealed class Deleter : OneToManyTaskBase, IDeleteTask
		{
			/// <summary>
			/// Deletes all detail rows of one field with a single SQL DELETE. Its WHERE holds one
			/// equality per join condition: the detail column equals the owner's property value in
			/// database form. For example, a field joined on two property pairs gives two
			/// equalities in the WHERE group.
			/// </summary>
			private sealed class DetailsDeleter : IDmoTask
			{
				private readonly OneToManyFieldInfo mField;
				private readonly DmoInfo mDmoInfo;
				private readonly DmoInfo mDetailInfo;
				private readonly object mOwner;

				public DetailsDeleter(OneToManyFieldInfo field, DmoInfo detailType, object owner)
				{
					mField = field;
					// The owner's info is taken from the object itself, so at nested levels it is
					// the detail type of the level above, not the factory's class.
					mDmoInfo = DmoInfo.Get(owner);
					mDetailInfo = detailType;
					mOwner = owner;
				}

				public void Execute(IDmoSessionService session)
				{
					session.IsNotNullA("session");
					var dom = new lib.SqlDoms.DeleteDom(mDetailInfo.MappedDBObject);
					foreach (var cond in mField.JoinConditions) {
						var lproj = mDmoInfo.Fields[cond.LeftProp];
						var rproj = mDetailInfo.Fields[cond.RightProp];
						var value = lproj.GetValue(mOwner);
						// The column side is built with the empty join manager and aliases, since
						// the DELETE names only the detail table.
						var left = rproj.FieldSqlCreator.BuildExpression(JoinManager.Empty, JoinAlias.Empty, JoinAlias.Empty);
						// The owner's value passes through the field's type converter before it
						// becomes the constant.
						var right = new lib.SqlDoms.ConstExpression(lproj.TypeConverter.ToDB(value));
						dom.Where.Conditions.Add(lib.SqlDoms.SqlCondition.EQ(left, right));
					}

					// Unlike the other detail tasks, this one runs its SQL at once, in the
					// session's transaction.
					var builder = lib.SqlDoms.SqlDom.Build(dom, session);
					builder.ExecuteNonQuery(session.Transaction.SqlUtil);

					//perp for commit
					session.AddTask(new OneToManyDetailsAfterCommit(mField.GetValue(mOwner)));
				}
			}
			public Deleter(IDeleteTask baseDeleter, DmoInfo dmoInfo)
				: base(baseDeleter, dmoInfo)
			{
			}

			/// <summary>
			/// The owner's own delete runs first; the detail deletes are only queued with AddTask.
			/// </summary>
			public void Execute(IDmoSessionService session)
			{
				session.IsNotNullA("session");
				Inner.Execute(session);
				DeleteDetails(session, mDmoInfo, DmoObject);
			}

			/// <summary>
			/// Static so that DeleterByID can reuse it with an object it loaded. For an owner A
			/// whose list L holds items b1 and b2 of a type with a list N, it queues three tasks in
			/// order: N of b1, N of b2, then L of A.
			/// </summary>
			public static void DeleteDetails(IDmoSessionService session, DmoInfo dmoInfo, object dmoObject)
			{
				// Details of details are visited before this level's delete is queued, so deeper
				// deletes are queued before shallower ones.
				foreach (var field in dmoInfo.OneToManyFields) {
					var detailInfo = field.DetailInfo;
					// A detail type with no lists of its own needs no walk over its items, since
					// its rows all go with the single DELETE queued below.
					if (detailInfo.OneToManyFields.Any()) {
						foreach (var obj in field.GetValue(dmoObject)) {
							DeleteDetails(session, detailInfo, obj);
						}
					}

					session.AddTask(new DetailsDeleter(field, detailInfo, dmoObject));
				}
			}

			public int RowAffetcted
			{
				get
				{
					// The cast holds because the constructor accepts only an IDeleteTask as the
					// inner task.
					return ((IDeleteTask) Inner).RowAffetcted;
				}
			}
		}

		/// <summary>
		/// Loads the owner before the delete by id, so its details are deleted as Deleter does.
		/// </summary>
		private sealed class DeleterByID : DecorateTask<IDmoTask>, IDmoTask
		{
			private readonly DmoInfo mDmoInfo;
			private readonly IDmoIdentity mID;

			public DeleterByID(IDmoTask baseTask, DmoInfo dmoInfo, IDmoIdentity id)
				: base(baseTask)
			{
				mDmoInfo = dmoInfo;
				mID = id;
			}

			public void Execute(IDmoSessionService session)
			{
				// The load comes before the base delete because the row cannot be read once it is
				// gone. The session must also be an IDmoSession, or the cast throws. A null result
				// still lets the delete run but skips the details.
				object dmoObject = ((IDmoSession)session).Load(mID);
				BaseTask.Execute(session);
				if (dmoObject != null)
					Deleter.DeleteDetails(session, mDmoInfo, dmoObject);
			}
		}

		private sealed class Updater : OneToManyTaskBase, IDmoObjectTask
		{
			/// <summary>
			/// Turns the changes tracked by one detail list into tasks: deletes, deletes by id,
			/// inserts and updates, then a cascade into the lists of unchanged or modified items.
			/// </summary>
			private sealed class DetailsUpdater : IDmoTask
			{
				private readonly IDmoList mList;
				private readonly DmoInfo mDetailInfo;

				public DetailsUpdater(DmoInfo detailType, IDmoList list)
				{
					mList = list;
					mDetailInfo = detailType;
				}

				public void Execute(IDmoSessionService session)
				{
					// Items that get their own delete or insert task are collected here so that
					// the cascade leaves them out.
					var deletedAndNewItems = new HashSet<object>();

					// Deletes go first so a new item can reuse a key freed by a deleted one.
					foreach (var item in mList.GetDeletedObjects()) {
						var obj = item;
						deletedAndNewItems.Add(obj);
						session.AddTask(mDetailInfo.CreateDeleter(obj));
					}
					foreach (var id in mList.GetDeletedByIDs()) {
						session.AddTask(mDetailInfo.CreateDeleter(id));
					}
					foreach (var item in mList.GetNewObjects()) {
						var obj = item;
						deletedAndNewItems.Add(obj);
						session.AddTask(mDetailInfo.CreateInserter(obj));
					}

					// Modified items stay out of the set, so they get both an update task and the
					// cascade into their own lists.
					foreach (var item in mList.GetModifedObjects()) {
						var obj = item;
						session.AddTask(mDetailInfo.CreateUpdater(obj));
					}

					UpdateCascade(session, deletedAndNewItems);

					//perp for commit
					session.AddTask(new OneToManyDetailsAfterCommit(mList));
				}

				/// <summary>
				/// For each list field of the detail type, each item the list enumerates and that
				/// is not in the set gets the same pair of tasks Updater.Execute queues for the
				/// owner. For example, with x new and y unchanged, only y gets a foreign-key
				/// updater and a nested DetailsUpdater.
				/// </summary>
				private void UpdateCascade(IDmoSessionService session, HashSet<object> deletedAndNewItems)
				{
					// 级联交给create
					foreach (var field in mDetailInfo.OneToManyFields) {
						foreach (var o in mList) {
							if (deletedAndNewItems.Contains(o) == false) {
								var list = field.GetValue(o);
								session.AddTask(new OneToManyDetailsforeignerKeysUpdater(mDetailInfo, field, o));
								session.AddTask(new DetailsUpdater(field.DetailInfo, list));
							}
						}
					}
				}
			}

			public Updater(IDmoObjectTask baseInserter, DmoInfo dmoInfo)
				: base(baseInserter, dmoInfo)
			{
			}

			/// <summary>
			/// After the owner's update, each list field gets a foreign-key updater queued ahead of
			/// the DetailsUpdater for the same list.
			/// </summary>
			public void Execute(IDmoSessionService session)
			{
				session.IsNotNullA("session");
				Inner.Execute(session);

				foreach (var field in mDmoInfo.OneToManyFields) {
					//如果deatilList有外键属性值，需要更新
					var detailList = field.GetValue(DmoObject);
					session.AddTask(new OneToManyDetailsforeignerKeysUpdater(mDmoInfo, field, DmoObject));
					session.AddTask(new DetailsUpdater(field.DetailInfo, detailList));
				}
			}
		}

		private sealed class Inserter : OneToManyTaskBase, IDmoObjectTask
		{
			/// <summary>
			/// Queues an insert for every item in the list, with no look at change tracking, then
			/// the after-commit task.
			/// </summary>
			private sealed class DetailsInserter : IDmoTask
			{
				private readonly IDmoList mList;
				private readonly DmoInfo mDetailInfo;
				public DetailsInserter(DmoInfo detailType, IDmoList list)
				{
					mList = list;
					mDetailInfo = detailType;
				}

				public void Execute(IDmoSessionService session)
				{
					session.IsNotNullA("session");

					foreach (object item in mList) {
						session.AddTask(mDetailInfo.CreateInserter(item));
					}

					//perp for commit
					session.AddTask(new OneToManyDetailsAfterCommit(mList));
				}
			}

			public Inserter(IDmoObjectTask baseInserter, DmoInfo dmoInfo)
				: base(baseInserter, dmoInfo)
			{
			}

			/// <summary>
			/// Same pairing as Updater.Execute, except that every item of each detail list is
			/// queued for insert.
			/// </summary>
			public void Execute(IDmoSessionService session)
			{
				session.IsNotNullA("session");
				Inner.Execute(session);

				foreach (var field in mDmoInfo.OneToManyFields) {
					var detailList = field.GetValue(DmoObject);
					session.AddTask(new OneToManyDetailsforeignerKeysUpdater(mDmoInfo, field, DmoObject));
					session.AddTask(new DetailsInserter(field.DetailInfo, detailList));
				}
			}
		}
	}

	/// <summary>
	/// Holds the owner class's DmoInfo in a protected field, which the insert, update and delete
	/// wrappers read directly.
	/// </summary>
	internal abstract class OneToManyTaskBase : ObjectTaskDecorate<IDmoObjectTask>
	{
		protected readonly DmoInfo mDmoInfo;

		protected OneToManyTaskBase(IDmoObjectTask baseInserter, DmoInfo dmoInfo)
			: base(baseInserter)
		{
			mDmoInfo = dmoInfo;
		}
	}
}
