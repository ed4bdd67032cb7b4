/*
 * Checks the SQL Server text and parameters built from DmoQuery, from DQL text, from XDQuery XML
 * and from hand-built DQueryDom models, using two mapped classes. DqOrder's CustomerName is a
 * reference field, so a plain select of DqOrder joins DqCustomer on CustomerCode = Code. Sql
 * builds for SqlClient/SqlServer and returns only the text; tests that also check parameters keep
 * the SqlExecutor and read its parameters by index.
 */
using System.Collections.Generic;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;
using Xunit;

namespace Rallevex.Tests.Core
{
    [MapToTable("DqCustomer")]
    [KeyField("Code")]
    public class DqCustomer
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }

    [MapToTable("DqOrder")]
    [KeyField("Id")]
    public class DqOrder
    {
        public int Id { get; set; }
        public string CustomerCode { get; set; }
        public decimal Amount { get; set; }

        /// <summary>
        /// CustomerName is not a column of DqOrder: it is read as DqCustomer.Name through the join,
        /// and the insert, update and delete statements below leave it out.
        /// </summary>
        [ReferenceTo(typeof(DqCustomer), "Name")]
        [Join("CustomerCode", "Code")]
        public string CustomerName { get; set; }
    }

    public class DQuerySqlTests
    {
        private static string Sql(DQueryDom dom)
        {
            // Each build numbers its parameters from @P1.
            return dom.NewBuild(DbProviderType.SqlClient, DbmsType.SqlServer).Sql;
        }

        [Fact]
        public void DmoQueryJoinsTheTableOfAReferenceField()
        {
            DmoQuery query = new DmoQuery(typeof(DqOrder));
            query.Where.Conditions.Add(DQCondition.EQ("Id", 3));

            // SqlServerDb supplies the provider and DBMS the build needs.
            SqlExecutor sql = query.NewBuild(new SqlServerDb());

            // The main table is aliased _t0 and the joined one _t1; the 3 of the condition is
            // parameter @P1, read back at index 0.
            Assert.Equal("select [_t0].[Id], [_t0].[CustomerCode], [_t0].[Amount], [_t1].[Name] from [DqOrder] [_t0]"
                         + " left outer join [DqCustomer] [_t1] on ([_t0].[CustomerCode] = [_t1].[Code])"
                         + " where ([_t0].[Id] = @P1)", sql.Sql);
            Assert.Equal(3, sql[0]);
        }

        [Fact]
        public void DqlConditionTakesItsParameterOrIsDroppedWithoutIt()
        {
            const string dql = "select a.Id from [Rallevex.Tests.Core.DqOrder] as a where a.Amount > @min order by a.Id desc";

            // With @min supplied, the condition keeps it as @P1 holding 5m.
            SqlExecutor sql = DQueryDom.Parse(dql, new Dictionary<string, object> { { "@min", 5m } })
                                       .NewBuild(DbProviderType.SqlClient, DbmsType.SqlServer);
            Assert.Equal("select [a].[Id] from [DqOrder] [a] where ([a].[Amount] > @P1) order by [a].[Id] desc", sql.Sql);
            Assert.Equal(5m, sql[0]);

            // Parsed without parameters, the condition that needs @min is dropped while the order
            // by stays.
            Assert.Equal("select [a].[Id] from [DqOrder] [a] order by [a].[Id] desc", Sql(DQueryDom.Parse(dql)));
        }

        [Fact]
        public void XDQueryBuildsTheSameModel()
        {
            // length='5' becomes top (@P1), and the Sum's prompt becomes its column name 'Total'.
            const string xml = "<Select xmlns='urn:Rallevex:XDQuery' length='5'>"
                               + "<Columns><Field name='Id'/><Sum field='Amount' alias='o' prompt='Total'/></Columns>"
                               + "<From><DmoClass class='Rallevex.Tests.Core.DqOrder, Rallevex.Tests' alias='o'/></From>"
                               + "<GroupBy><Field name='Id' alias='o'/></GroupBy></Select>";

            Assert.Equal("select top (@P1) [o].[Id], SUM([o].[Amount]) 'Total' from [DqOrder] [o] group by [o].[Id]",
                         Sql(DQueryDom.Parse(xml)));

            // A Where after a Union is read too.
            const string union = "<Select xmlns='urn:Rallevex:XDQuery'><Columns><Field name='Id'/></Columns>"
                               + "<From><DmoClass class='Rallevex.Tests.Core.DqOrder, Rallevex.Tests'/></From>"
                               + "<Union><Select><Columns><Field name='Id'/></Columns>"
                               + "<From><DmoClass class='Rallevex.Tests.Core.DqOrder, Rallevex.Tests'/></From></Select></Union>"
                               + "<Where><Dql>Id > 1</Dql></Where></Select>";
            // The Where that follows the Union is applied to the outer select. That select has no
            // alias, so its names are bare, while the united select gets _t0; the parts are joined
            // by newline, union, newline.
            Assert.Equal("select [Id] from [DqOrder] where ([Id] > @P1)\nunion\nselect [_t0].[Id] from [DqOrder] [_t0]", Sql(DQueryDom.Parse(union)));
        }

        [Fact]
        public void SubQueryAliasesDoNotHideTheOuterOnes()
        {
            // The subquery gets its own alias (_t1) and does not reuse the outer _t0.
            DQueryDom sub = new DQueryDom(new JoinAlias(typeof(DqCustomer)));
            sub.Columns.Add(DQSelectColumn.Field("Code"));
            DQueryDom query = new DQueryDom(new JoinAlias(typeof(DqOrder)));
            query.Columns.Add(DQSelectColumn.Field("Id"));
            query.Where.Conditions.Add(DQCondition.InSubQuery(DQExpression.Field("CustomerCode"), sub));

            Assert.Equal("select [_t0].[Id] from [DqOrder] [_t0] where [_t0].[CustomerCode] in"
                         + " (select [_t1].[Code] from [DqCustomer] [_t1])", Sql(query));
        }

        [Fact]
        public void TableStatementsNameTheirSingleTableWithoutAlias()
        {
            // These single-table statements name their columns without an alias. The update sets
            // every column, the key Id included, and matches the old key as a fourth parameter.
            var creator = DmoInfo.Get(typeof(DqOrder)).SqlCreator;

            Assert.Equal("insert into [DqOrder] ([Id], [CustomerCode], [Amount]) values (@P1, @P2, @P3)",
                         creator.CreateInsert().Sql);
            Assert.Equal("update [DqOrder] set [Id] = @P1, [CustomerCode] = @P2, [Amount] = @P3 where ([Id] = @P4)",
                         creator.CreateUpdate().Sql);
            Assert.Equal("delete from [DqOrder] where ([Id] = @P1)", creator.CreateDelete().Sql);
        }

        [Fact]
        public void DqlJoinsAndKeepsOperatorPrecedence()
        {
            const string dql = "select a.Id, c.Name, a.CustomerName from [Rallevex.Tests.Core.DqOrder] as a"
                               + " left join [Rallevex.Tests.Core.DqCustomer] as c on a.CustomerCode = c.Code"
                               + " where c.Name like 'x%' and a.Amount > 1 + 2 * 3";

            // DqCustomer is joined twice: once under the DQL alias c and once under _t0 for the
            // CustomerName reference. 1 + 2 * 3 keeps * inside +, giving @P2 + (@P3 * @P4).
            Assert.Equal("select [a].[Id], [c].[Name], [_t0].[Name] from [DqOrder] [a]"
                         + " left outer join [DqCustomer] [c] on ([a].[CustomerCode] = [c].[Code])"
                         + " left outer join [DqCustomer] [_t0] on ([a].[CustomerCode] = [_t0].[Code])"
                         + " where ([c].[Name] like @P1 and ([a].[Amount] > (@P2 + (@P3 * @P4))))",
                         Sql(DQueryDom.Parse(dql)));

            // "contains" had no entry in the operator priority table.
            SqlExecutor contains = DQueryDom.Parse("select a.Id from [Rallevex.Tests.Core.DqOrder] as a where a.Id = 1 and a.CustomerCode contains 'x'")
                                            .NewBuild(DbProviderType.SqlClient, DbmsType.SqlServer);
            // contains becomes like, and the operand is wrapped in % at both ends.
            Assert.Equal("select [a].[Id] from [DqOrder] [a] where (([a].[Id] = @P1) and [a].[CustomerCode] like @P2)", contains.Sql);
            Assert.Equal("%x%", contains[1]);
        }

        [Fact]
        public void OnlyQueriesHaveACacheKey()
        {
            DQueryDom query = new DQueryDom(new JoinAlias(typeof(DqOrder)));
            query.Columns.Add(DQSelectColumn.Sum(JoinAlias.Empty, "Amount", null));
            query.Where.Conditions.Add(DQCondition.EQ("CustomerCode", "c1"));

            DQueryDomHash hash;
            // A select has a query hash; its clone gives the same hash text, and the hash depends
            // on the DqOrder type.
            Assert.True(query.TryGetQueryHash(out hash));
            Assert.Equal(((DQueryDom)query.Clone()).GetQueryHash().ToString(), hash.ToString());
            Assert.Contains(TypeDesc.Get(typeof(DqOrder)), hash.GetDepends());

            // A delete model has no query hash.
            Assert.False(new DQDeleteDom(typeof(DqOrder)).TryGetQueryHash(out hash));
        }

        private sealed class SqlServerDb : IMultiDbEnabled
        {
            public DbProviderType DbProvider { get { return DbProviderType.SqlClient; } }
            public DbmsType DBMS { get { return DbmsType.SqlServer; } }
        }
    }
}
