/*
 * Runs DQL and XDQuery against the test database (Database collection), after the constructor
 * inserts three OrmCustomer rows and three OrmGrown rows, and checks both the generated SQL and
 * the rows read back. Each test opens its own session, which Dispose releases. Where puts a
 * condition under a select of OrmCustomer IDs, Column reads the first column of each row, and
 * XDQuery builds the XML form from an Orm class name, column elements and an optional Where.
 */
using System;
using System.Collections.Generic;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.EnterpriseServices.DomainObjects2.Dql;
using Rallevex.Tests.Orm;
using Rallevex.Utils.Data;
using Xunit;

namespace Rallevex.Tests.Core
{
    [Collection("Database")]
    public class DqlFaultTests : IDisposable
    {
        private const string Select = "select c.ID from [Rallevex.Tests.Orm.OrmCustomer] as c";
        private readonly IDmoSessionWithTransaction mSession;

        public DqlFaultTests()
        {
            OrmDb.Tables(typeof(OrmCustomer), typeof(OrmGrown));
            mSession = Dmo.NewSession();
            mSession.Insert(new OrmCustomer { ID = 1, Name = "Ann", Credit = 30 });
            mSession.Insert(new OrmCustomer { ID = 2, Name = "Bob", Credit = 20 });
            mSession.Insert(new OrmCustomer { ID = 3, Name = "Cy", Credit = 10 });
            mSession.Insert(new OrmGrown { ID = 1, Qty = 2 });
            // Row 2 gets no Qty; Count(Qty) giving 2 of 3 rows below shows that its Qty reads as
            // null.
            mSession.Insert(new OrmGrown { ID = 2 });
            mSession.Insert(new OrmGrown { ID = 3, Qty = 5 });
        }

        public void Dispose()
        {
            mSession.Dispose();
        }

        private static string Sql(DQueryDom query)
        {
            return query.NewBuild(DbProviderType.SqlClient, DbmsType.SqlServer).Sql;
        }

        private static string Where(string dql)
        {
            return Sql(DQueryDom.Parse(Select + " where " + dql));
        }

        /// <summary>The first column of each row.</summary>
        private List<object> Column(DQueryDom query)
        {
            List<object> values = new List<object>();
            using (IDQDataReader reader = mSession.ExecuteReader(query))
            {
                while (reader.Read())
                    values.Add(reader[0]);
            }
            return values;
        }

        private static DQueryDom XDQuery(string from, string columns, string where)
        {
            // The class name is qualified with the Rallevex.Tests.Orm namespace and assembly; a
            // null where leaves out the Where element entirely.
            return DQueryDom.Parse("<Select xmlns='urn:Rallevex:XDQuery'><Columns>" + columns + "</Columns>"
                                   + "<From><DmoClass class='Rallevex.Tests.Orm." + from + ", Rallevex.Tests'/></From>"
                                   + (where == null ? "" : "<Where>" + where + "</Where>") + "</Select>");
        }

        [Fact]
        public void DqlEndsOnNewlinesLocatesErrorsAndKeepsNotInAndIsToTheirOperand()
        {
            // A trailing newline ended the tokenizer by reading past the text.
            Assert.Equal("select [c].[ID] from [OrmCustomer] [c] where ([c].[ID] = @P1)", Sql(DQueryDom.Parse(Select + " where c.ID = 1\n")));
            // CRLF line ends, both inside the text and at its end, parse the same as a plain
            // newline.
            Assert.Equal("select [c].[ID] from [OrmCustomer] [c] where ([c].[ID] = @P1)", Sql(DQueryDom.Parse(Select + "\r\nwhere c.ID = 2\r\n")));

            // Strings and parameters took the buffer offset as their column, on line 0.
            Assert.Equal(new Location(2, 15), Assert.Throws<DqlSyntaxException>(() => DQueryDom.Parse(Select + "\n\nwhere c.ID = 1 'Ann'")).Location);
            Assert.Equal(new Location(1, 17), Assert.Throws<DqlSyntaxException>(() => DQueryDom.Parse(Select + "\nwhere c.ID = @id @id")).Location);

            // not binds tighter than and/or.
            Assert.Equal("select [c].[ID] from [OrmCustomer] [c] where (not ([c].[Name] = @P1) and ([c].[Credit] > @P2))",
                         Where("not c.Name='Ann' and c.Credit>25"));
            // This reads as (ID=1 and not Name='Bob') or ID=3, which gives 1 and 3.
            Assert.Equal(new object[] { 1, 3 }, Column(DQueryDom.Parse(Select + " where c.ID=1 and not c.Name='Bob' or c.ID=3 order by c.ID")));

            // in, not in and is [not] null take the operand on their left.
            Assert.Equal("select [c].[ID] from [OrmCustomer] [c] where (([c].[Name] = @P1) or [c].[ID] in (@P2, @P3))",
                         Where("c.Name='x' or c.ID in (1,2)"));
            Assert.Equal("select [c].[ID] from [OrmCustomer] [c] where (([c].[ID] = @P1) and ([c].[Credit] + @P2) is not null)",
                         Where("c.ID = 1 and c.Credit + 1 is not null"));
            // Only Cy (3) passes: its name matches and its ID is not 1 or 2.
            Assert.Equal(new object[] { 3 }, Column(DQueryDom.Parse(Select + " where c.Name='Cy' and c.ID not in (1,2)")));
        }

        [Fact]
        public void XDQueryDqlHasPrecedenceCountsValuesAndNotLikeExcludesEveryWord()
        {
            Assert.Equal("select ([Credit] + (@P1 * @P2)) from [OrmCustomer]",
                         Sql(XDQuery("OrmCustomer", "<Dql>Credit + 2 * 3</Dql>", null)));
            DQueryDom greater = XDQuery("OrmCustomer", "<Field name='ID'/>", "<Dql>Credit > 5 + 10</Dql>");
            Assert.Equal("select [ID] from [OrmCustomer] where ([Credit] > (@P1 + @P2))", Sql(greater));
            // The condition is Credit > 15, which Ann (30) and Bob (20) meet.
            Assert.Equal(new object[] { 1, 2 }, Column(greater));

            // Count skips the null Qty of row 2 and comes back as a long.
            Assert.Equal(new object[] { 2L }, Column(XDQuery("OrmGrown", "<Dql>Count(Qty)</Dql>", null)));

            // The value splits into the words Ann and Bob, and a name like either word is
            // excluded, which leaves Cy (3).
            Assert.Equal(new object[] { 3 }, Column(XDQuery("OrmCustomer", "<Field name='ID'/>",
                                                           "<NotLike><Field name='Name'/><String value='Ann Bob'/></NotLike>")));
        }

        [Fact]
        public void SubqueryEndsAtItsParenGroupsNestAndXDQueryTakesAnOperatorAfterAParen()
        {
            // The subquery's where took the list's ')', and a group closed inside a group was counted as open.
            Assert.Equal(new object[] { 1, 2 }, Column(DQueryDom.Parse(Select + " where c.ID in (select q.ID from [Rallevex.Tests.Orm.OrmCustomer] as q where q.Credit > 15) order by c.ID")));
            // Nested groups are written back with one set of brackets around each comparison.
            Assert.Equal("select [c].[ID] from [OrmCustomer] [c] where (([c].[ID] = @P1) or ([c].[ID] = @P2))", Where("((c.ID = 1) or (c.ID = 2))"));

            // After ')' the <Dql> tokenizer wanted an operand, so it refused '*'.
            Assert.Equal(new object[] { 1, 3 }, Column(XDQuery("OrmGrown", "<Field name='ID'/>", "<Dql>IfNull(Qty, 0) * 2 > 3</Dql>")));
            // Count() counts all three rows, and doubling gives 6.
            Assert.Equal(new object[] { 6L }, Column(XDQuery("OrmGrown", "<Dql>Count() * 2</Dql>", null)));
        }
    }
}
