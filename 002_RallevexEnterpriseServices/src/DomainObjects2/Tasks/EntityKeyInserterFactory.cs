/*
 * Decorates an inserter factory so that each inserted object first receives a new EntityKey, made
 * from the class's type id and a running number. The wrapped inserter then performs the insert.
 * Numbers come from per-database counters that are seeded and incremented with Interlocked, so
 * concurrent inserts on one factory get distinct numbers.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    using System.Collections.Concurrent;
    using System.Data;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
    using Rallevex.EnterpriseServices.SqlDoms;
    using Rallevex.Utils;

    internal sealed class EntityKeyInserterFactory : Decorate<IDmoInserterFactory>, IDmoInserterFactory
    {
        private readonly IDmoFieldInfo mEntityKeyField;
        private readonly short mEntityKey;
        /// <summary>
        /// One counter per database (Database.GetKey), however its sessions were opened.
        /// </summary>
        private readonly ConcurrentDictionary<string, StrongBox<long>> mLastNos = new ConcurrentDictionary<string, StrongBox<long>>();

        public EntityKeyInserterFactory(IDmoInserterFactory baseFactory, IDmoFieldInfo entityKeyField)
            : base(baseFactory)
        {
            mEntityKeyField = entityKeyField;
            // The type id comes from DmoTypeIDAttribute on the key field's class and is the same
            // for every key this factory makes.
            mEntityKey = DmoTypeIDAttribute.GetID(entityKeyField.DmoClass);
        }

        public IDmoObjectTask CreateInserter(object dmoObject)
        {
            IDmoObjectTask inner = Inner.CreateInserter(dmoObject);
            return new Inserter(inner, this);
        }

        private sealed class Inserter : ObjectTaskDecorate<IDmoObjectTask>, IDmoObjectTask
        {
            private readonly EntityKeyInserterFactory mFactory;

            public Inserter(IDmoObjectTask baseInserter, EntityKeyInserterFactory factory)
                : base(baseInserter)
            {
                mFactory = factory;
            }

            public void Execute(IDmoSessionService session)
            {
                PCheck.IsNotNullA(session, "session");
                // The key is set before the inner insert so that the insert writes it. A failed
                // insert does not return its number to the counter, so gaps can appear.
                mFactory.mEntityKeyField.SetValue(DmoObject, mFactory.NewKey(session));
                Inner.Execute(session);
            }
        }

        /// <summary>
        /// A database's counter is seeded once from its MAX(key) on first use, then incremented
        /// atomically. Example: stored max No 41 gives next keys 42, 43, and so on.
        /// </summary>
        private EntityKey NewKey(IDmoSessionService session)
        {
            // The session must be an IDmoSessionWithTransaction, or the cast throws. GetOrAdd may
            // run the seeding delegate more than once under contention, but only one box is kept.
            StrongBox<long> lastNo = mLastNos.GetOrAdd(Database.GetKey(session), x => new StrongBox<long>(InitLastNo((IDmoSessionWithTransaction)session)));
            // Interlocked.Increment returns the incremented value, so two threads never receive
            // the same number.
            return new EntityKey(mEntityKey, Interlocked.Increment(ref lastNo.Value));
        }

        /// <summary>
        /// 执行Max(Key)
        /// </summary>
        private long InitLastNo(IDmoSessionWithTransaction session)
        {
            // Selects MAX of the key column over the key field's class table.
            DQueryDom maxKeyQuery = new DQueryDom(new JoinAlias(mEntityKeyField.DmoClass));
            maxKeyQuery.Columns.Add(DQSelectColumn.Max(mEntityKeyField.Name));

            EntityKey? key = (EntityKey?)session.ExecuteScalar(maxKeyQuery);
            // An empty table gives null and a seed of 0, so the first key number is 1; only the No
            // part of a stored key is used.
            return key == null ? 0 : key.Value.No;
        }
    }
}
