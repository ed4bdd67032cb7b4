/*
 * Three mapped classes form a two-level one-to-many chain, folder to docs to pages, each detail
 * joined by its parent's ID. The tests check that deletes, inserts and replacements of details
 * reach the database. The constructor drops and recreates the tables before each test, so row
 * counts start from zero. Count reads a table's row count in a session without a transaction.
 */
using System.Linq;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.DomainObjects2.Tasks;
using Xunit;

namespace Rallevex.Tests.Orm
{
    [MapToTable("OrmFaultFolder")]
    public class OrmFaultFolder
    {
        public int ID { get; set; }

        /// <summary>
        /// A doc belongs to the folder whose ID equals the doc's FolderID.
        /// </summary>
        [OneToMany(typeof(OrmFaultDoc), "ID")]
        [Join("ID", "FolderID")]
        public DmoCollection<OrmFaultDoc> Docs { get; } = new DmoCollection<OrmFaultDoc>();
    }

    [MapToTable("OrmFaultDoc")]
    public class OrmFaultDoc
    {
        public int ID { get; set; }
        public int FolderID { get; set; }

        [OneToMany(typeof(OrmFaultPage), "ID")]
        [Join("ID", "DocID")]
        public DmoCollection<OrmFaultPage> Pages { get; } = new DmoCollection<OrmFaultPage>();
    }

    [MapToTable("OrmFaultPage")]
    public class OrmFaultPage
    {
        public int ID { get; set; }
        public int DocID { get; set; }
    }

    /// <summary>One-to-many details.</summary>
    [Collection("Database")]
    public class DetailFaultTests
    {
        /// <summary>
        /// Registered as a before-delete trigger on docs; the test expects every detail to be
        /// deleted even with a trigger present.
        /// </summary>
        private sealed class NoOp : IBeforeTrigger
        {
            public void OnBefore(TriggerContext context)
            {
            }
        }

        public DetailFaultTests()
        {
            // xUnit constructs the class once per test, so every test starts with empty tables,
            // including the order tables used by the last test.
            OrmDb.Tables(typeof(OrmFaultFolder), typeof(OrmFaultDoc), typeof(OrmFaultPage), typeof(OrmCustomer), typeof(OrmOrder), typeof(OrmOrderLine));
        }

        private static object Count(string table)
        {
            using (IDmoSessionWithTransaction session = Dmo.NewSession(SessionBehaviors.NoTransaction))
            {
                return session.ExecuteSqlScalar("select count(*) from " + table);
            }
        }

        private static OrmFaultFolder Folder(int id, int firstDoc)
        {
            // For example, Folder(2, 2) gives folder 2 holding doc 2, which holds page 20.
            OrmFaultFolder folder = new OrmFaultFolder { ID = id };
            OrmFaultDoc doc = new OrmFaultDoc { ID = firstDoc };
            doc.Pages.Add(new OrmFaultPage { ID = firstDoc * 10 });
            folder.Docs.Add(doc);
            return folder;
        }

        [Fact]
        public void ThreeLevelDeletesReachEveryDetail()
        {
            new NoOp().RegisterBeforeDelete(typeof(OrmFaultDoc));
            OrmDb.Insert(Folder(1, 1), Folder(2, 2));

            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                // Folder 1 is deleted as a loaded object and folder 2 by identity only; both must
                // take their docs and pages with them.
                session.Delete(session.Load(new DmoIdentity(typeof(OrmFaultFolder), 1)));
                session.Delete(new DmoIdentity(typeof(OrmFaultFolder), 2));
                session.Commit();
            }

            Assert.Equal(new object[] { 0, 0, 0 }, new[] { Count("OrmFaultFolder"), Count("OrmFaultDoc"), Count("OrmFaultPage") });
        }

        [Fact]
        public void ANewDetailWithItsOwnDetailsIsInsertedOnce()
        {
            OrmDb.Insert(Folder(1, 1));
            OrmFaultFolder loaded = (OrmFaultFolder)Dmo.Load(typeof(OrmFaultFolder), 1);
            OrmFaultDoc doc = new OrmFaultDoc { ID = 3 };
            doc.Pages.Add(new OrmFaultPage { ID = 30 });
            loaded.Docs.Add(doc);

            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                ((IDmoSessionService)session).AddTask(new OneToManyDetailsUpdater(DmoInfo.Get(typeof(OrmFaultDoc)), loaded.Docs));
                session.Commit();
            }

            // Doc 1 with page 10 plus doc 3 with page 30 makes two of each, so doc 3 and its page
            // were inserted exactly once.
            Assert.Equal(new object[] { 2, 2 }, new[] { Count("OrmFaultDoc"), Count("OrmFaultPage") });
        }

        [Fact]
        public void ReplacedDetailLineIsDeletedBeforeItsNewOneIsInserted()
        {
            OrmOrder order = new OrmOrder { ID = 2 };
            order.Lines.Add(new OrmOrderLine { LineNo = 1, Item = "old" });
            OrmDb.Insert(order);

            OrmOrder loaded = (OrmOrder)Dmo.Load(typeof(OrmOrder), 2);
            // The removed line and its replacement share LineNo 1; the update must delete the old
            // line before inserting the new one, leaving the single line "new".
            loaded.Lines.RemoveAt(0);
            loaded.Lines.Add(new OrmOrderLine { LineNo = 1, Item = "new" });
            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                session.Update(loaded);
                session.Commit();
            }

            Assert.Equal("new", ((OrmOrder)Dmo.Load(typeof(OrmOrder), 2)).Lines.Single().Item);
        }
    }
}
