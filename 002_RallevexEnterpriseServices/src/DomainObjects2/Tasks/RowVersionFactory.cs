/*
 * Adds optimistic locking, through an int row-version property, to insert, update and delete
 * tasks. Inserts and updates are wrapped in tasks that work out the next version and queue a task,
 * at lowest priority, that writes it to the object's property. Deletes are wrapped so that
 * OptimizerLockException is thrown when no row was affected. Deleting by identity is refused with
 * a DmoException that names the class.
 */
using Rallevex.Utils;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
	internal sealed class RowVersionFactory : IDmoUpdaterFactory, IDmoInserterFactory, IDmoDeleterFactory, IDmoDeleterByIDFactory
	{
		/// <summary>
		/// Must be an Int32 property. RowVersionTaskBase checks this, so a wrong field fails when
		/// the first insert or update task is created, not when the factory is built.
		/// </summary>
		private readonly IDmoFieldInfo mRowVersionField;
		private readonly IDmoInserterFactory mInnerInserter;
		private readonly IDmoUpdaterFactory mInnerUpdater;
		private readonly IDmoDeleterFactory mInnerDeleter;

		public RowVersionFactory(
				IDmoFieldInfo rowVersionField,
				IDmoInserterFactory innerInserter,
				IDmoUpdaterFactory innerUpdater,
				IDmoDeleterFactory innerDeleter)
		{
			mRowVersionField = rowVersionField;
			mInnerInserter = innerInserter;
			mInnerUpdater = innerUpdater;
			mInnerDeleter = innerDeleter;
		}

		public IDmoObjectTask CreateUpdater(object dmoObject)
		{
			return new Updater(mInnerUpdater.CreateUpdater(dmoObject), mRowVersionField);
		}

		public IDmoObjectTask CreateInserter(object dmoObject)
		{
			return new Inserter(mInnerInserter.CreateInserter(dmoObject), mRowVersionField);
		}

		public IDeleteTask CreateDeleter(object dmoObject)
		{
			return new Deleter(mInnerDeleter.CreateDeleter(dmoObject));
		}

		public IDmoTask CreateDeleter(IDmoIdentity id)
		{
			throw new DmoException("不支持对启用了RowVersion的Dmo对象'" + id.DmoClass.FullName + "'进行IDmoIdentity删除");
		}

		private sealed class Deleter : DeleterTaskDecorate, IDeleteTask
		{
			public Deleter(IDeleteTask baseDeleter)
				: base(baseDeleter)
			{
			}
			public void Execute(IDmoSessionService session)
			{
				Inner.Execute(session);
				// A count of zero is reported as a version conflict, since no row matched the
				// object being deleted.
				if (RowAffetcted == 0)
					throw new OptimizerLockException("乐观锁定失败，数据库中的数据与待删除的数据版本不同。数据已经被修改或者删除");
			}
		}

		private abstract class RowVersionTaskBase : ObjectTaskDecorate<IDmoObjectTask>
		{
			private readonly IDmoFieldInfo mRowVersionField;

			protected RowVersionTaskBase(IDmoObjectTask baseTask, IDmoFieldInfo rowVersionField) : base(baseTask)
			{
				rowVersionField.IsNotNullA("rowVersionField");
				(rowVersionField.FieldType == TypeDesc.Get(typeof(int))).Assert("RowVersion字段必须是int32类型");
				mRowVersionField = rowVersionField;
			}

			/// <summary>
			/// Maps the version the object holds now to the version stored once the task is done.
			/// </summary>
			protected abstract int GenRowVersion(int version);

			public void Execute(IDmoSessionService session)
			{
				// An insert writes the property as it stands, so a new object's version (-1 -> 0) is set before the row is written.
				if (this is Inserter)
					mRowVersionField.SetValue(DmoObject, GenRowVersion(GetRowVersion()));
				Inner.Execute(session);
				// For an insert the property already holds the generated value, so -1 becomes 0
				// before the insert and 0 stays 0 here. For an update the property is untouched,
				// so 3 gives 4.
				int ver = GenRowVersion(GetRowVersion());
				// The new version is queued with TaskPriority.Lowest rather than set now, so the
				// object keeps its old version while the update itself runs.
				session.AddTask(new RowVersionPropertyUpdater(mRowVersionField, DmoObject, ver), TaskPriority.Lowest);
			}

			private int GetRowVersion()
			{
				return (int)mRowVersionField.GetValue(DmoObject);
			}

		}

		private sealed class Updater : RowVersionTaskBase, IDmoObjectTask
		{
			public Updater(IDmoObjectTask updater, IDmoFieldInfo rowVersionField)
				: base(updater, rowVersionField)
			{
			}

			protected override int GenRowVersion(int version)
			{
				return version + 1;
			}
		}

		private sealed class Inserter : RowVersionTaskBase, IDmoObjectTask
		{
			public Inserter(IDmoObjectTask baseInserter, IDmoFieldInfo rowVersionField)
				: base(baseInserter, rowVersionField)
			{

			}

			protected override int GenRowVersion(int version)
			{
				// Only -1 is mapped; any other starting value is kept, so an object created with
				// version 5 is inserted with 5.
				if (version == -1) { return 0; }
				return version;
			}
		}


	}
}
