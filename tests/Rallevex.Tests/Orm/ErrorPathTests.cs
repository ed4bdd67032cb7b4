/*
 * Tests of ORM sessions on less common paths. A reader over a class with detail lines returns
 * objects with their details loaded. A query that fails in the database leaves the session able to
 * insert and commit. The row version check guards deletes as well as updates. The constructor
 * creates the tables for customers, orders, order lines and stock before each test.
 */
using System.Linq;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.Utils.Data;
using Xunit;

namespace Rallevex.Tests.Orm
{
    /// <summary>
    /// OrmDb.Tables is never called for this class, so queries against its table fail in the
    /// database.
    /// </summary>
    [MapToTable("OrmNoSuchTable")]
    public class OrmUnmapped
    {
        public int ID { get; set; }
    }

    [Collection("Database")]
    public class ErrorPathTests
    {
        public ErrorPathTests()
        {
            OrmDb.Tables(typeof(OrmCustomer), typeof(OrmOrder), typeof(OrmOrderLine), typeof(OrmStock));
        }

        [Fact]
        public void ReaderOfAClassWithDetailsGivesThemLoaded()
        {
            OrmOrder order = new OrmOrder { ID = 1 };
            order.Lines.Add(new OrmOrderLine { LineNo = 1, Item = "a" });
            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                session.Insert(order);

                // Single also checks that the reader returned exactly one order.
                OrmOrder read = (OrmOrder)session.ExecuteReader(new DmoQuery(typeof(OrmOrder))).Cast<object>().Single();

                Assert.Equal("a", read.Lines.Single().Item);
            }
        }

        [Fact]
        public void AFailedReaderLeavesTheSessionUsable()
        {
            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                // The failure comes from the database as a SqlUtilException; the same session then
                // inserts and commits.
                Assert.Throws<SqlUtilException>(() => session.ExecuteList(new DmoQuery(typeof(OrmUnmapped))));

                session.Insert(new OrmCustomer { ID = 1, Name = "a" });
                session.Commit();
            }
        }

        [Fact]
        public void RowVersionGuardsDeletesToo()
        {
            OrmStock stock = new OrmStock { ID = 1 };
            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                session.Insert(stock);
                // A delete by identity carries no version and throws DmoException; an object with
                // version 5, which does not match the stored row, throws OptimizerLockException;
                // the inserted object itself deletes.
                Assert.Throws<DmoException>(() => session.Delete(new DmoIdentity(typeof(OrmStock), 1)));
                Assert.Throws<OptimizerLockException>(() => session.Delete(new OrmStock { ID = 1, Version = 5 }));
                session.Delete(stock);
                session.Commit();
            }
        }
    }
}
