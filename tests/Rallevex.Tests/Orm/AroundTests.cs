/*
 * Tests of ORM behaviour that runs around writes: the query cache, change notifications, before
 * and after triggers, and object transactions. Each test first creates the tables it uses with
 * OrmDb.Tables. Save runs its work in a new transactional session and commits it. Tests that
 * switch global state on (Dmo.CacheEnabled, the notification service) either restore it or set it
 * in a known order. The xUnit "Database" collection keeps these tests from running in parallel
 * with the other database tests.
 */
using System;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.EnterpriseServices.DomainObjects2.Notification;
using Rallevex.Utils.Caching;
using Rallevex.Utils.Data;
using Xunit;

namespace Rallevex.Tests.Orm
{
    [MapToTable("OrmWatched")]
    public class OrmWatched
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    [MapToTable("OrmAudited")]
    public class OrmAudited
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    [Collection("Database")]
    public class AroundTests
    {
        /// <summary>
        /// Records each notification it is given as "OpType:ID".
        /// </summary>
        private sealed class Watch : IWatch
        {
            public readonly List<string> Seen = new List<string>();

            public void OnChange(NotificationRec notify)
            {
                Seen.Add(notify.OpType + ":" + ((OrmWatched)notify.DmoObject).ID);
            }
        }

        private sealed class Audit : IBeforeTrigger, IAfterTrigger
        {
            /// <summary>
            /// One static key for the class, so that OnBefore and OnAfter reach the same value
            /// through TriggerContext within a write.
            /// </summary>
            private static readonly Guid mKey = Guid.NewGuid();
            public readonly List<string> Log = new List<string>();

            public void OnBefore(TriggerContext context)
            {
                // Stores the name before the change and then appends "!", so OnAfter can log the
                // old and the new name; inserting "a" logs "a->a!".
                context.SetValue(mKey, ((OrmAudited)context.Dmo).Name);
                ((OrmAudited)context.Dmo).Name += "!";
            }

            public void OnAfter(TriggerContext context)
            {
                Log.Add(context.GetValue(mKey) + "->" + ((OrmAudited)context.Dmo).Name);
            }
        }

        private static void Save(Action<IDmoSessionWithTransaction> work)
        {
            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                work(session);
                // Commit runs only if work returned without throwing.
                session.Commit();
            }
        }

        [Fact]
        public void CachedQueryIsServedUntilADmoWriteInvalidatesIt()
        {
            OrmDb.Tables(typeof(OrmCustomer));
            // Parsed once and reused, so all three counts are the same query for the cache.
            DQueryDom count = DQueryDom.Parse("select count(c.ID) from [Rallevex.Tests.Orm.OrmCustomer] as c");
            CacheManager.Init(new HashtableCacheService());
            // The finally block turns the cache off again so later tests do not see cached
            // results.
            Dmo.CacheEnabled = true;
            try
            {
                using (IDmoSessionWithTransaction session = Dmo.NewSession(SessionBehaviors.NoTransaction))
                {
                    Assert.Equal(0L, session.ExecuteScalar(count));
                    using (ISqlUtil sqlUtil = OrmDb.Instance.CreateSqlUtil())
                        sqlUtil.ExecuteNonQuery("insert into OrmCustomer (ID, Name, Credit) values (1, 'a', 0)");
                    Assert.Equal(0L, session.ExecuteScalar(count));
                }

                // A write through Dmo invalidates the cached count, so the next count returns both
                // rows, 2.
                Save(s => s.Insert(new OrmCustomer { ID = 2, Name = "b" }));

                using (IDmoSessionWithTransaction session = Dmo.NewSession(SessionBehaviors.NoTransaction))
                    Assert.Equal(2L, session.ExecuteScalar(count));
            }
            finally
            {
                Dmo.CacheEnabled = false;
            }
        }

        [Fact]
        public void WatchHearsCommittedChangesOnceAServiceIsSet()
        {
            OrmDb.Tables(typeof(OrmWatched));
            // The server's start sets a notification service too: it goes first, so that it can't undo the Init(null) below.
            Assert.NotNull(TestServer.Url);
            Watch watch = new Watch();
            // Only inserts and updates are watched.
            DmoInfo.Get(typeof(OrmWatched)).WatchChanges(OpTypes.Insert | OpTypes.Update, watch);

            // With no service set, the insert of ID 1 is not delivered to the watch.
            DmoNotification.Init(null);
            Save(s => s.Insert(new OrmWatched { ID = 1, Name = "unheard" }));

            DmoNotification.Init(new TestDmoNotificationService());
            OrmWatched watched = new OrmWatched { ID = 2, Name = "a" };
            Save(s => s.Insert(watched));
            watched.Name = "b";
            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                session.Update(watched);
                // The update is rolled back, so the watch does not hear it.
                session.Rollback();
            }
            Save(s => s.Update(watched));
            // Waits for pending notifications before the watch's list is checked.
            DmoNotification.WaitAll();

            // Only ID 2's insert and its committed update appear; ID 1 and the rolled-back update
            // do not.
            Assert.Equal(new[] { "Insert:2", "Update:2" }, watch.Seen);
        }

        [Fact]
        public void TriggersRunAroundEachWriteAndShareTheSessionValues()
        {
            OrmDb.Tables(typeof(OrmAudited));
            Audit audit = new Audit();
            // Registers the same Audit for the before and after sides of insert, update and
            // delete.
            audit.RegisterBeforeInsert(typeof(OrmAudited));
            audit.RegisterAfterInsert(typeof(OrmAudited));
            audit.RegisterBeforeUpdate(typeof(OrmAudited));
            audit.RegisterAfterUpdate(typeof(OrmAudited));
            audit.RegisterBeforeDelete(typeof(OrmAudited));
            audit.RegisterAfterDelete(typeof(OrmAudited));

            OrmAudited audited = new OrmAudited { ID = 1, Name = "a" };
            Save(s => s.Insert(audited));
            Save(s => s.Update(audited));
            Save(s => s.Delete(audited));

            // Each write appends "!" to the object in memory, so the next write starts from the
            // last result: the insert logs "a->a!", the update "a!->a!!", the delete "a!!->a!!!".
            Assert.Equal(new[] { "a->a!", "a!->a!!", "a!!->a!!!" }, audit.Log);
            // The delete removed the row by ID even though the trigger changed Name beforehand.
            Assert.Null(Dmo.Load(typeof(OrmAudited), 1));
        }

        [Fact]
        public void ObjectTransactionRestoresItsObjectsOnRollback()
        {
            OrmCustomer customer = new OrmCustomer { ID = 1, Name = "a", Credit = 1m };
            IObjectTransaction transaction = Dmo.NewObjectTransaction();
            // The state added here is what Rollback restores; the changes made after Add are
            // undone.
            transaction.Add(customer);
            customer.Name = "b";
            customer.Credit = 2m;
            transaction.Rollback();

            Assert.Equal("a", customer.Name);
            Assert.Equal(1m, customer.Credit);
        }
    }
}
