/*
 * Provides the basic insert, update and delete tasks through one shared instance. Each task holds
 * only its target object or identity. When executed, it passes that target and the session to
 * DmoBroker's matching method. The delete task also keeps the affected row count for callers
 * through IDeleteTask.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    using Rallevex.Utils;
    using Rallevex.EnterpriseServices.DomainObjects2;

    internal sealed class DefaultTasksFactory : IDmoUpdaterFactory, IDmoInserterFactory, IDmoDeleterByIDFactory, IDmoDeleterFactory
    {
        /// <summary>
        /// The only instance, because the constructor is private.
        /// </summary>
        public static readonly DefaultTasksFactory Default = new DefaultTasksFactory();

        /// <summary>
        /// Shared holder for tasks that act on an object; it rejects a null object at construction.
        /// </summary>
        private abstract class BaseDmoObjectTask
        {
            private readonly object mDmoObject;

            protected BaseDmoObjectTask(object dmoObject)
            {
                PCheck.IsNotNullA(dmoObject, "dmoObject");
                mDmoObject = dmoObject;
            }

            public object DmoObject
            {
                get
                {
                    return mDmoObject;
                }
            }
        }

        private DefaultTasksFactory()
        {
        }

        public IDmoObjectTask CreateUpdater(object dmoObject) => new Updater(dmoObject);

        public IDmoObjectTask CreateInserter(object dmoObject) => new Inserter(dmoObject);

        /// <summary>
        /// The identity is stored unchecked, with no null test, unlike the object-based tasks.
        /// </summary>
        public IDmoTask CreateDeleter(IDmoIdentity id) => new DeleterByID(id);

        public IDeleteTask CreateDeleter(object dmoObject) => new Deleter(dmoObject);

        private sealed class Inserter : BaseDmoObjectTask, IDmoObjectTask, IDmoTask
        {
            public Inserter(object dmo)
                : base(dmo)
            {
            }

            public void Execute(IDmoSessionService session) => DmoBroker.Insert(session, DmoObject);
        }

        private sealed class Updater : BaseDmoObjectTask, IDmoObjectTask, IDmoTask
        {
            public Updater(object dmoObject)
                : base(dmoObject)
            {
            }

            public void Execute(IDmoSessionService session) => DmoBroker.Update(session, DmoObject);
        }

        private sealed class Deleter : BaseDmoObjectTask, IDeleteTask, IDmoObjectTask, IDmoTask
        {
            private int mRowAffected;

            public Deleter(object dmoObject)
                : base(dmoObject)
            {
                // -1 marks "not executed yet", and RowAffetcted asserts against it.
                mRowAffected = -1;
            }

            public void Execute(IDmoSessionService session) => mRowAffected = DmoBroker.Delete(session, DmoObject);

            public int RowAffetcted
            {
                get
                {
                    // Reading this before Execute fails the assertion, whose message says to wait
                    // until Execute has run.
                    PCheck.Assert(mRowAffected != -1, "必须等到Task.Execute()方法执行后，才能访问RowAffected属性");
                    return mRowAffected;
                }
            }
        }

        private sealed class DeleterByID : IDmoTask
        {
            private readonly IDmoIdentity mID;

            public DeleterByID(IDmoIdentity id)
            {
                mID = id;
            }

            /// <summary>
            /// The broker's return value is discarded here.
            /// </summary>
            public void Execute(IDmoSessionService session) => DmoBroker.Delete(session, mID);
        }
    }
}
