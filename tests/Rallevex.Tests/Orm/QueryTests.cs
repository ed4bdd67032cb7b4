/*
 * Runs queries against the ORM in every form it accepts: DmoQuery, DQueryDom, DQL text with
 * parameters, XDQuery XML, set-based update, delete and insert-select DOMs, and raw SQL with
 * %-named parameters. The constructor seeds three customers (credits 30, 20 and 10) and three
 * orders (two for Ann, one for Bob) through mSession. Every test then works in that same session,
 * which is never committed and is disposed by Dispose. Rows copies any DQueryDom result into
 * object arrays for the assertions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.EnterpriseServices.SqlDoms;
using Xunit;

namespace Rallevex.Tests.Orm
{
    [Collection("Database")]
    public class QueryTests : IDisposable
    {
        /// <summary>
        /// This one session is opened per test instance. The seed rows and each test's statements
        /// all run in it, so the tests see the uncommitted data.
        /// </summary>
        private readonly IDmoSessionWithTransaction mSession;

        public QueryTests()
        {
            OrmDb.Tables(typeof(OrmCustomer), typeof(OrmOrder), typeof(OrmOrderLine));
            mSession = Dmo.NewSession();
            mSession.Insert(new OrmCustomer { ID = 1, Name = "Ann", Credit = 30 });
            mSession.Insert(new OrmCustomer { ID = 2, Name = "Bob", Credit = 20 });
            mSession.Insert(new OrmCustomer { ID = 3, Name = "Cy", Credit = 10 });
            mSession.Insert(new OrmOrder { ID = 10, CustomerID = 1 });
            mSession.Insert(new OrmOrder { ID = 11, CustomerID = 1 });
            mSession.Insert(new OrmOrder { ID = 12, CustomerID = 2 });
        }

        public void Dispose()
        {
            mSession.Dispose();
        }

        /// <summary>
        /// Each row's fields are copied by ordinal into a new array, so the values remain usable
        /// after the reader is disposed by the using block.
        /// </summary>
        private List<object[]> Rows(DQueryDom query)
        {
            List<object[]> rows = new List<object[]>();
            using (IDQDataReader reader = mSession.ExecuteReader(query))
            {
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                        row[i] = reader[i];
                    rows.Add(row);
                }
            }
            return rows;
        }

        [Fact]
        public void DmoQueryFiltersOrdersAndPages()
        {
            DmoQuery query = new DmoQuery(typeof(OrmCustomer));
            query.Where.Conditions.Add(DQCondition.GreaterThanOrEqual("Credit", 10m));
            query.OrderBy.Expressions.Add(DQOrderByExpression.Create("Name", true));
            // All three credits are at least 10, so three rows are sorted by Name. Offset 1 with
            // count 1 leaves the middle name, Bob, whichever direction the sort runs.
            query.Range = new SelectRange(1, 1);

            IList page = mSession.ExecuteList(query);

            Assert.Equal("Bob", ((OrmCustomer)page.Cast<object>().Single()).Name);
            // Offset 2 with count 5 over three customers leaves a single row, which the test
            // expects to be Cy.
            Assert.Equal("Cy", ((OrmCustomer)mSession.ExecuteReader(new DmoQuery(typeof(OrmCustomer)) { Range = new SelectRange(2, 5) }).Cast<object>().Single()).Name);
            // ExecuteScalar on the paged query is expected to return the same single object, Bob.
            Assert.Equal("Bob", ((OrmCustomer)mSession.ExecuteScalar(query)).Name);
        }

        [Fact]
        public void DQueryDomJoinsGroupsAndCounts()
        {
            JoinAlias o = new JoinAlias("o", typeof(OrmOrder));
            JoinAlias c = new JoinAlias("c", typeof(OrmCustomer));
            DQueryDom query = new DQueryDom(o);
            // An inner join of orders to customers on CustomerID = ID. Cy has no orders, so Cy
            // produces no group.
            query.From.AddJoin(JoinType.Inner, new DQDmoSource(c), DQCondition.EQ(DQExpression.Field(o, "CustomerID"), DQExpression.Field(c, "ID")));
            query.Columns.Add(DQSelectColumn.Field("Name", c, "Name", false));
            query.Columns.Add(DQSelectColumn.Create(DQExpression.Count(), "Orders"));
            query.GroupBy.Expressions.Add(DQExpression.Field(c, "Name"));
            query.OrderBy.Expressions.Add(DQOrderByExpression.Create(DQExpression.Field(c, "Name"), false));

            List<object[]> rows = Rows(query);

            // Grouping by name counts Ann's orders 10 and 11 as 2 and Bob's order 12 as 1.
            Assert.Equal(new[] { "Ann:2", "Bob:1" }, rows.Select(x => x[0] + ":" + x[1]));
            // AsCount is expected to turn the grouped query into a count of its result rows: two
            // groups give 2.
            Assert.Equal(2, System.Convert.ToInt32(mSession.ExecuteSqlScalar(query.AsCount(mSession as Rallevex.Utils.Data.IMultiDbEnabled))));
        }

        [Fact]
        public void UnionAppendsTheSecondSelect()
        {
            DQueryDom first = new DQueryDom(new JoinAlias(typeof(OrmCustomer)));
            first.Columns.Add(DQSelectColumn.Field("Name"));
            first.Where.Conditions.Add(DQCondition.EQ("ID", 1));
            DQueryDom second = new DQueryDom(new JoinAlias(typeof(OrmCustomer)));
            second.Columns.Add(DQSelectColumn.Field("Name"));
            second.Where.Conditions.Add(DQCondition.EQ("ID", 3));
            // The union adds Cy (ID 3) to Ann (ID 1). The results are sorted in C# because a union
            // without its own ORDER BY has no fixed row order.
            first.UnionNext.Select = second;

            Assert.Equal(new[] { "Ann", "Cy" }, Rows(first).Select(x => (string)x[0]).OrderBy(x => x));
        }

        [Fact]
        public void DqlTakesParametersAndDropsAnAbsentOne()
        {
            const string dql = "select c.Name from [Rallevex.Tests.Orm.OrmCustomer] as c where c.Credit > @min order by c.Name";

            // With @min at 25, only Ann's credit of 30 passes.
            Assert.Equal(new[] { "Ann" }, Rows(DQueryDom.Parse(dql, new Dictionary<string, object> { { "@min", 25m } })).Select(x => x[0]));
            // With no value supplied for @min, the condition is dropped, so all three customers
            // come back.
            Assert.Equal(3, Rows(DQueryDom.Parse(dql)).Count);
            // Ann (customer 1) has two orders. The count is expected back as a long.
            Assert.Equal(2L, mSession.ExecuteScalar(DQueryDom.Parse("select count(o.ID) from [Rallevex.Tests.Orm.OrmOrder] as o where o.CustomerID = @c",
                                                                    new Dictionary<string, object> { { "@c", 1 } })));
        }

        [Fact]
        public void XDQueryXmlRunsLikeCode()
        {
            // The XML groups orders by CustomerID, counts them and sorts descending: customer 2
            // with 1 order, then customer 1 with 2. The class is given with its assembly name.
            const string xml = "<Select xmlns='urn:Rallevex:XDQuery'>"
                               + "<Columns><Field name='CustomerID'/><Count/></Columns>"
                               + "<From><DmoClass class='Rallevex.Tests.Orm.OrmOrder, Rallevex.Tests'/></From>"
                               + "<GroupBy><Field name='CustomerID'/></GroupBy><OrderBy><OrderExpression desc='true'><Field name='CustomerID'/></OrderExpression></OrderBy></Select>";

            Assert.Equal(new[] { "2:1", "1:2" }, Rows(DQueryDom.Parse(xml)).Select(x => x[0] + ":" + x[1]));
        }

        [Fact]
        public void SetBasedStatementsChangeRows()
        {
            DQUpdateDom update = new DQUpdateDom(typeof(OrmCustomer));
            // Adds 5 to each credit below 25: 20 becomes 25 and 10 becomes 15, while 30 is
            // unchanged, so the sum is 70.
            update.Columns.Add(new DQUpdateColumn("Credit", DQExpression.Add(DQExpression.Field("Credit"), DQExpression.Value(5m))));
            update.Where.Conditions.Add(DQCondition.LessThan("Credit", 25m));
            mSession.ExecuteNonQuery(update);

            DQDeleteDom delete = new DQDeleteDom(typeof(OrmOrder));
            // Deletes Bob's order 12, leaving orders 10 and 11.
            delete.Where.Conditions.Add(DQCondition.EQ("CustomerID", 2));
            mSession.ExecuteNonQuery(delete);

            DQueryDom select = new DQueryDom(new JoinAlias(typeof(OrmCustomer)));
            select.Columns.Add(DQSelectColumn.Field("ID"));
            select.Columns.Add(DQSelectColumn.Create(DQExpression.Add(DQExpression.Field("ID"), DQExpression.Value(100)), "LineNo"));
            select.Columns.Add(DQSelectColumn.Field("Name"));
            DQInsertSelectDom insert = new DQInsertSelectDom(typeof(OrmOrderLine), select);
            insert.Columns.Add("OrderID");
            insert.Columns.Add("LineNo");
            insert.Columns.Add("Item");
            mSession.ExecuteNonQuery(insert);

            Assert.Equal(70m, mSession.ExecuteSqlScalar("select sum(Credit) from OrmCustomer"));
            Assert.Equal(2, mSession.ExecuteSqlScalar("select count(*) from OrmOrder"));
            Assert.Equal("Cy", mSession.ExecuteSqlScalar("select Item from OrmOrderLine where LineNo = 103"));
        }

        [Fact]
        public void RawSqlTakesNamedParameters()
        {
            // "%1;%2" lists the parameter names separated by semicolons. The values follow in the
            // same order: Name "Ada", then ID 1.
            mSession.ExecuteSqlNonQuery("update OrmCustomer set Name = %1 where ID = %2", "%1;%2", "Ada", 1);

            Assert.Equal("Ada", mSession.ExecuteSqlScalar("select Name from OrmCustomer where ID = %1", "%1", 1));
        }
    }
}
