/*
 * Maps OrmCustomer, which the other test classes also use, and checks basic session work. Insert,
 * Update and Delete run at once and are committed; queued AddNew, AddUpdate and AddDelete run only
 * on Commit or Go and are undone by Rollback; Dmo.Load reads by key. The constructor recreates the
 * customer table for each test.
 */
using System;
using Rallevex.EnterpriseServices.DomainObjects2;
using Xunit;

namespace Rallevex.Tests.Orm
{
    [MapToTable("OrmCustomer")]
    public class OrmCustomer
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public decimal Credit { get; set; }
    }

    [Collection("Database")]
    public class SessionTests
    {
        public SessionTests()
        {
            OrmDb.Tables(typeof(OrmCustomer));
        }

        /// <summary>
        /// The read runs in its own session without a transaction, so it sees only committed rows,
        /// and it returns null when no row has that key.
        /// </summary>
        private static OrmCustomer Load(int id)
        {
            using (IDmoSessionWithTransaction session = Dmo.NewSession(SessionBehaviors.NoTransaction))
            {
                return (OrmCustomer)session.Load(new DmoIdentity(typeof(OrmCustomer), id));
            }
        }

        [Fact]
        public void InsertUpdateDeleteRunAtOnce()
        {
            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                OrmCustomer ann = new OrmCustomer { ID = 1, Name = "Ann", Credit = 2.5m };
                session.Insert(ann);
                // The row can be loaded back in the same session, which shows that Insert ran at
                // once.
                Assert.Equal("Ann", ((OrmCustomer)session.Load(new DmoIdentity(typeof(OrmCustomer), 1))).Name);
                ann.Name = "Anna";
                session.Update(ann);
                session.Insert(new OrmCustomer { ID = 2, Name = "Bob" });
                session.Delete(new DmoIdentity(typeof(OrmCustomer), 2));
                session.Commit();
            }

            OrmCustomer loaded = Load(1);
            Assert.Equal("Anna", loaded.Name);
            Assert.Equal(2.5m, loaded.Credit);
            Assert.Null(Load(2));
        }

        [Fact]
        public void QueuedWorkRunsOnCommitAndRollbackUndoesIt()
        {
            OrmCustomer ann = new OrmCustomer { ID = 1, Name = "Ann" };
            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                session.AddNew(ann);
                session.AddNew(new OrmCustomer { ID = 2, Name = "Bob" });
                // The AddNew calls are only queued, so a separate session does not find customer 1
                // before Commit.
                Assert.Null(Load(1));
                session.Commit();
            }
            Assert.Equal("Ann", Load(1).Name);

            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                ann.Name = "Anna";
                session.AddUpdate(ann);
                // An object carrying only ID 2 is enough to queue the delete.
                session.AddDelete(new OrmCustomer { ID = 2 });
                session.Go();
                // Go runs the queued update and delete, and Rollback undoes both, so Ann and Bob
                // remain as committed.
                session.Rollback();
            }
            Assert.Equal("Ann", Load(1).Name);
            Assert.Equal("Bob", Load(2).Name);
        }

        [Fact]
        public void DmoLoadReadsByKeyWithoutASessionOfItsOwn()
        {
            OrmDb.Insert(new OrmCustomer { ID = 7, Name = "Dee" });

            Assert.Equal("Dee", ((OrmCustomer)Dmo.Load(typeof(OrmCustomer), 7)).Name);
        }
    }
}
