/*
 * Checks which change notices reach a watch. WatchInserts initializes Dmo, registers a watch for
 * inserts of OrmFaultNotice and then initializes DmoNotification with a test service. Each Watch
 * records the notices it gets as "OpType:ID". Every test calls DmoNotification.WaitAll before
 * asserting, so that all sent notices have been delivered.
 */
using System.Collections.Generic;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.DomainObjects2.Notification;
using Xunit;

namespace Rallevex.Tests.Orm
{
    public class OrmFaultNotice
    {
        public int ID { get; set; }
    }

    /// <summary>Change notifications (DmoNotification's service is process-wide).</summary>
    [Collection("Database")]
    public class NotificationFaultTests
    {
        private sealed class Watch : IWatch
        {
            public readonly List<string> Seen = new List<string>();

            public void OnChange(NotificationRec notify)
            {
                // DmoObject is cast to OrmFaultNotice, so this watch only suits notices for that
                // type.
                Seen.Add(notify.OpType + ":" + ((OrmFaultNotice)notify.DmoObject).ID);
            }
        }

        private static Watch WatchInserts()
        {
            Database.InitDmo();
            Watch watch = new Watch();
            DmoInfo.Get(typeof(OrmFaultNotice)).WatchChanges(OpTypes.Insert, watch);
            DmoNotification.Init(new TestDmoNotificationService());
            return watch;
        }

        [Fact]
        public void NoticeWithoutAWatchIsSkipped()
        {
            Watch watch = WatchInserts();

            using (IDmoSessionWithTransaction session = Dmo.NewSession(SessionBehaviors.NoTransaction))
            {
                // The watch covers inserts only, so this lost-sync notice for the type finds none
                // and is skipped, while the insert after it still arrives.
                session.NotifyLostSync(typeof(OrmFaultNotice));
                session.NotifyInsert(new OrmFaultNotice { ID = 1 });
                session.Commit();
            }
            DmoNotification.WaitAll();

            Assert.Equal(new[] { "Insert:1" }, watch.Seen);
        }

        private sealed class Recorded : IDmoTask
        {
            public bool Ran;

            public void Execute(IDmoSessionService session)
            {
                Ran = true;
            }
        }

        [Fact]
        public void ACommitSendsOnlyItsOwnNoticesAndARollbackDropsItsWork()
        {
            Watch watch = WatchInserts();
            Recorded rolledBack = new Recorded();

            using (IDmoSessionWithTransaction session = Dmo.NewSession(SessionBehaviors.NoTransaction))
            {
                session.NotifyInsert(new OrmFaultNotice { ID = 2 });
                // Each Commit sends only the notices added since the previous commit or rollback:
                // first 2, then 3.
                session.Commit();
                session.NotifyInsert(new OrmFaultNotice { ID = 3 });
                session.Commit();
                session.NotifyInsert(new OrmFaultNotice { ID = 4 });
                ((IDmoSessionService)session).AddTask(rolledBack);
                // Rollback drops notice 4 and the added task, which never runs; the session stays
                // usable, and the next commit sends 5.
                session.Rollback();
                session.NotifyInsert(new OrmFaultNotice { ID = 5 });
                session.Commit();
            }
            DmoNotification.WaitAll();

            Assert.Equal(new[] { "Insert:2", "Insert:3", "Insert:5" }, watch.Seen);
            Assert.False(rolledBack.Ran);
        }
    }
}
