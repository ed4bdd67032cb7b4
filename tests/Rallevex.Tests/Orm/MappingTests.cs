/*
 * Maps an order, its customer name and its order lines onto tables and a view, then checks how Dmo
 * sessions handle them. The tests cover a reference field read through its join, detail lines that
 * follow their master through insert, load, update and delete, edits on a collection attached to a
 * session, and a view class built from its DQL definition. xUnit builds a new instance for each
 * test, so the constructor gives every test fresh tables holding customers Ann (ID 1) and Bob (ID
 * 2).
 */
using System.Collections;
using System.Linq;
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Xunit;

namespace Rallevex.Tests.Orm
{
    [MapToTable("OrmOrder")]
    public class OrmOrder
    {
        public int ID { get; set; }
        public int CustomerID { get; set; }

        /// <summary>
        /// The test expects this value to come from the Name of the customer whose ID equals
        /// CustomerID on load, and any value set before insert not to be stored.
        /// </summary>
        [ReferenceTo(typeof(OrmCustomer), "Name")]
        [Join("CustomerID", "ID")]
        public string CustomerName { get; set; }

        /// <summary>
        /// Lines holds the rows whose OrderID equals this order's ID. The test expects them to load
        /// sorted by LineNo, with OrderID filled in from the master.
        /// </summary>
        [OneToMany(typeof(OrmOrderLine), "LineNo")]
        [Join("ID", "OrderID")]
        public DmoCollection<OrmOrderLine> Lines { get; } = new DmoCollection<OrmOrderLine>();
    }

    /// <summary>
    /// OrderID is never set by the tests on a line; it is expected to be filled from the owning
    /// order.
    /// </summary>
    [MapToTable("OrmOrderLine")]
    [KeyField("OrderID")]
    [KeyField("LineNo")]
    public class OrmOrderLine
    {
        public int OrderID { get; set; }
        public int LineNo { get; set; }
        public string Item { get; set; }
    }

    /// <summary>
    /// The definition is DQL that names classes in brackets. DomainObjectParser turns it into the
    /// SQL that creates the view.
    /// </summary>
    [MapToView("OrmOrderView", Definition = "select o.ID, c.Name as 'Customer' from [Rallevex.Tests.Orm.OrmOrder] as o"
                                            + " join [Rallevex.Tests.Orm.OrmCustomer] as c on o.CustomerID = c.ID")]
    public class OrmOrderView
    {
        public int ID { get; set; }
        public string Customer { get; set; }
    }

    [Collection("Database")]
    public class MappingTests
    {
        public MappingTests()
        {
            OrmDb.Tables(typeof(OrmCustomer), typeof(OrmOrder), typeof(OrmOrderLine));
            OrmDb.Insert(new OrmCustomer { ID = 1, Name = "Ann", Credit = 500 }, new OrmCustomer { ID = 2, Name = "Bob" });
        }

        private static OrmOrder LoadOrder(int id)
        {
            return (OrmOrder)Dmo.Load(typeof(OrmOrder), id);
        }

        [Fact]
        public void ReferenceFieldIsReadThroughItsJoinAndNeverWritten()
        {
            // "ignored" is given for CustomerName, but the expected value is "Ann", read through
            // CustomerID 1.
            OrmDb.Insert(new OrmOrder { ID = 10, CustomerID = 1, CustomerName = "ignored" });

            Assert.Equal("Ann", LoadOrder(10).CustomerName);
        }

        [Fact]
        public void DetailsAreSavedLoadedAndDeletedWithTheirMaster()
        {
            OrmOrder order = new OrmOrder { ID = 20, CustomerID = 2 };
            // The lines are added with LineNo 2 before LineNo 1, so the expected load order a, b
            // shows sorting by LineNo rather than by insertion order.
            order.Lines.Add(new OrmOrderLine { LineNo = 2, Item = "b" });
            order.Lines.Add(new OrmOrderLine { LineNo = 1, Item = "a" });
            OrmDb.Insert(order);

            OrmOrder loaded = LoadOrder(20);
            Assert.Equal(new[] { "a", "b" }, loaded.Lines.Select(x => x.Item));
            // OrderID was never set on the lines, so 20 must come from the join of ID to OrderID.
            Assert.Equal(20, loaded.Lines[0].OrderID);

            // Removing "a" and adding "c" before Update means the update must delete one detail
            // row and insert another, leaving b, c.
            loaded.Lines.RemoveAt(0);
            loaded.Lines.Add(new OrmOrderLine { LineNo = 3, Item = "c" });
            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                session.Update(loaded);
                session.Commit();
            }
            Assert.Equal(new[] { "b", "c" }, LoadOrder(20).Lines.Select(x => x.Item));

            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                session.Delete(loaded);
                // The count is read inside the same session before commit, so the lines are
                // expected to be deleted together with their master.
                Assert.Equal(0, session.ExecuteSqlScalar("select count(*) from OrmOrderLine"));
                session.Commit();
            }
        }

        [Fact]
        public void AttachedCollectionSavesItsChangesOnCommit()
        {
            DmoCollection<OrmCustomer> customers = new DmoCollection<OrmCustomer>();
            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                session.Fill(customers, new DmoQuery(typeof(OrmCustomer)));
                // These edits happen before AttachDmoCollection, yet the commit is expected to
                // save all three: one delete, one rename and one insert.
                customers.RemoveAt(1);
                customers[0].Name = "Anna";
                customers.Add(new OrmCustomer { ID = 3, Name = "Cy" });
                session.AttachDmoCollection(customers);
                session.Commit();
            }

            // A session without a transaction reads the committed result: Anna and Cy.
            using (IDmoSessionWithTransaction session = Dmo.NewSession(SessionBehaviors.NoTransaction))
            {
                IList all = session.ExecuteList(new DmoQuery(typeof(OrmCustomer)));
                Assert.Equal(new[] { "Anna", "Cy" }, all.Cast<OrmCustomer>().Select(x => x.Name));
            }
        }

        [Fact]
        public void ViewClassReadsTheViewItsDqlDefines()
        {
            // Single also checks that parsing the one view class yields exactly one view.
            ViewDef view = DomainObjectParser.Parse(new[] { typeof(OrmOrderView) }).Views.Single();

            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                // The view is created and order 30 is inserted in the same session, so the query
                // that follows sees both.
                session.ExecuteSqlNonQuery(view.Definition);
                session.Insert(new OrmOrder { ID = 30, CustomerID = 2 });
                IList rows = session.ExecuteList(new DmoQuery(typeof(OrmOrderView)));
                // The only order, 30, belongs to customer 2, so the single row's Customer is Bob.
                Assert.Equal("Bob", ((OrmOrderView)rows.Cast<object>().Single()).Customer);
            }
        }
    }
}
