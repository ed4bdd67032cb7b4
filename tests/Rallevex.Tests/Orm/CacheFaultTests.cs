/*
 * Tests that with Dmo.CacheEnabled the query cache gives each query its own result. The
 * constructor creates four OrmCached rows, opens one session without a transaction, and starts a
 * fresh HashtableCacheService; Dispose turns the cache off and closes the session. Each test runs
 * queries that differ only in condition nesting, key or byte values, paging and distinct,
 * arithmetic grouping, time precision or target database, and checks the distinct results those
 * queries must have. A second database with an empty OrmCached table is set up once through
 * mOtherDb.
 */
using System;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.Utils.Caching;
using Rallevex.Utils.Data;
using Xunit;

namespace Rallevex.Tests.Orm
{
    [MapToTable("OrmCached")]
    public class OrmCached
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public EntityKey Ref { get; set; }
        public byte[] Data { get; set; }
        public DateTime? At { get; set; }
    }

    /// <summary>The query cache with Dmo.CacheEnabled: each query gets its own result.</summary>
    [Collection("Database")]
    public class CacheFaultTests : IDisposable
    {
        /// <summary>
        /// Built once per run: it creates the table in the "CacheFaultOther" database, then
        /// Dmo.Init registers that database and returns the number that sessions use to open it.
        /// The table there stays empty.
        /// </summary>
        private static readonly Lazy<int> mOtherDb = new Lazy<int>(() =>
        {
            string connectionString = Database.ConnectionString("CacheFaultOther");
            using (ISqlUtil sqlUtil = new SqlUtil(connectionString))
                Dmo.UpdateTables(sqlUtil, new[] { typeof(OrmCached) });
            return Dmo.Init(DbFactory.GetDmoSettings(DmoSettingsType.Direct, connectionString, DbProviderType.SqlClient));
        });

        /// <summary>
        /// Only row 4 has At set, to this time.
        /// </summary>
        private static readonly DateTime Noon = new DateTime(2026, 1, 2, 12, 0, 0);
        private readonly IDmoSessionWithTransaction mSession;

        public CacheFaultTests()
        {
            OrmDb.Tables(typeof(OrmCached));
            OrmDb.Insert(new OrmCached { ID = 1, Name = "Ann", Ref = new EntityKey(1, 1), Data = new byte[] { 1 } },
                         new OrmCached { ID = 2, Name = "Bob", Ref = new EntityKey(1, 2), Data = new byte[] { 2 } },
                         new OrmCached { ID = 3, Name = "Ann Bob", Ref = new EntityKey(1, 3), Data = new byte[] { 3 } },
                         new OrmCached { ID = 4, Name = "Ann", Ref = new EntityKey(1, 4), Data = new byte[] { 4 }, At = Noon });
            // Shared by the tests' helpers and disposed in Dispose.
            mSession = Dmo.NewSession(SessionBehaviors.NoTransaction);
            // A new cache service for each test, so results cached by an earlier test do not carry
            // over.
            CacheManager.Init(new HashtableCacheService());
            Dmo.CacheEnabled = true;
        }

        public void Dispose()
        {
            Dmo.CacheEnabled = false;
            mSession.Dispose();
        }

        /// <summary>
        /// Builds a select over OrmCached with one column aliased "C" and adds each condition to
        /// the Where list.
        /// </summary>
        private static DQueryDom Query(IDQExpression column, params IDQExpression[] conditions)
        {
            DQueryDom query = new DQueryDom(new JoinAlias(typeof(OrmCached)));
            query.Columns.Add(DQSelectColumn.Create(column, "C"));
            foreach (IDQExpression condition in conditions)
                query.Where.Conditions.Add(condition);
            return query;
        }

        private object Count(IDQExpression condition)
        {
            return mSession.ExecuteScalar(Query(DQExpression.Count(), condition));
        }

        /// <summary>
        /// Reads one Name at the given offset. With names Ann, Ann, Ann Bob and Bob, the results
        /// below show the order is ascending.
        /// </summary>
        private object Name(long offset, bool distinct)
        {
            DQueryDom query = Query(DQExpression.Field("Name"));
            query.OrderBy.Expressions.Add(DQOrderByExpression.Create("Name", false));
            query.Range = new SelectRange(offset, 1);
            query.Distinct = distinct;
            return mSession.ExecuteScalar(query);
        }

        [Fact]
        public void EachQueryGetsItsOwnCachedResult()
        {
            IDQExpression id1 = DQCondition.EQ("ID", 1), id2 = DQCondition.EQ("ID", 2), ann = DQCondition.EQ("Name", "Ann");
            IDQExpression name = DQExpression.Field("Name");

            // The same leaves nested differently: (ID=1 or ID=2) and ID=2 matches 1 row, while
            // ID=1 or (ID=2 and ID=2) matches 2.
            Assert.Equal(1L, Count(DQCondition.And(DQCondition.Or(id1, id2), id2)));
            Assert.Equal(2L, Count(DQCondition.Or(id1, DQCondition.And(id2, id2))));
            // Not(ID=1 and Ann) leaves rows 2, 3 and 4, which is 3; Not(ID=1) and Ann leaves only
            // row 4, which is 1.
            Assert.Equal(3L, Count(DQCondition.Not(DQCondition.And(id1, ann))));
            Assert.Equal(1L, Count(DQCondition.And(DQCondition.Not(id1), ann)));
            // One value "Ann Bob" matches row 3 only, while the two values "Ann" and "Bob" match
            // rows 1, 2 and 4, which is 3.
            Assert.Equal(1L, Count(DQCondition.InList(name, DQExpression.Value("Ann Bob"))));
            Assert.Equal(3L, Count(DQCondition.InList(name, DQExpression.Value("Ann"), DQExpression.Value("Bob"))));
            // EntityKey (1,1) matches row 1; (1,9) matches nothing, so the key's value must be
            // part of the cached query.
            Assert.Equal(1L, Count(DQCondition.EQ("Ref", new EntityKey(1, 1))));
            Assert.Equal(0L, Count(DQCondition.EQ("Ref", new EntityKey(1, 9))));
            // Byte arrays are compared by content: {1} matches row 1, {9} nothing.
            Assert.Equal(1L, Count(DQCondition.EQ("Data", new byte[] { 1 })));
            Assert.Equal(0L, Count(DQCondition.EQ("Data", new byte[] { 9 })));
            // Offset 0 is "Ann" and offset 2 is "Ann Bob"; with distinct the list is Ann, Ann Bob,
            // Bob, so offset 2 is "Bob".
            Assert.Equal("Ann", Name(0, false));
            Assert.Equal("Ann Bob", Name(2, false));
            Assert.Equal("Bob", Name(2, true));

            // The same query is run on the other database and returns 0 there, not this database's
            // cached 4.
            Assert.Equal(4L, mSession.ExecuteScalar(Query(DQExpression.Count())));
            using (IDmoSessionWithTransaction other = Dmo.NewSession(mOtherDb.Value, SessionBehaviors.NoTransaction))
                Assert.Equal(0L, other.ExecuteScalar(Query(DQExpression.Count())));
        }

        [Fact]
        public void EachDatabaseGroupingAndTimeGetsItsOwnResult()
        {
            // The same terms grouped differently: Sum((ID+1)*2) over IDs 1 to 4 is (2+3+4+5)*2 =
            // 28, and Sum(ID+1*2) is 10+4*2 = 18.
            Assert.Equal(28, mSession.ExecuteScalar(Query(DQExpression.Sum(DQExpression.Multiply(DQExpression.Add(DQExpression.Field("ID"), DQExpression.Value(1)), DQExpression.Value(2))))));
            Assert.Equal(18, mSession.ExecuteScalar(Query(DQExpression.Sum(DQExpression.Add(DQExpression.Field("ID"), DQExpression.Multiply(DQExpression.Value(1), DQExpression.Value(2)))))));
            Assert.Equal(1L, Count(DQCondition.GreaterThanOrEqual("At", Noon)));
            // A bound 100 ms after row 4's time matches nothing, so the sub-second part of the
            // time must be kept in the cached query.
            Assert.Equal(0L, Count(DQCondition.GreaterThanOrEqual("At", Noon.AddMilliseconds(100))));

            Assert.True(mOtherDb.Value > Dmo.DefaultDB); // its Dmo.Init made the table
            // Sessions opened by connection string reach the same two databases: the other one is
            // empty, and the test database has the 4 rows.
            using (IDmoSessionWithTransaction other = Dmo.NewSession(Database.ConnectionString("CacheFaultOther")))
                Assert.Equal(0L, other.ExecuteScalar(Query(DQExpression.Count())));
            using (IDmoSessionWithTransaction tests = Dmo.NewSession(OrmDb.Instance.ConnectionString))
                Assert.Equal(4L, tests.ExecuteScalar(Query(DQExpression.Count())));
        }

        [Fact]
        public void ARollbackEvictsWhatItsTransactionCached()
        {
            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                session.Insert(new OrmCached { ID = 5, Name = "Cy" });
                // Inside the transaction the uncommitted insert is counted, which gives 5.
                Assert.Equal(5L, session.ExecuteScalar(Query(DQExpression.Count())));
                session.Rollback();
            }
            // After the rollback the same query returns 4, not the 5 seen inside the transaction.
            Assert.Equal(4L, mSession.ExecuteScalar(Query(DQExpression.Count())));
        }

        [Fact]
        public void ACountSendsTheConvertedValue()
        {
            // The converter turns the value 1 into 10 before it is used; no row has ID 10, so the
            // count is 0, where the raw 1 would give 1.
            DQueryDom query = Query(DQExpression.Field("Name"), DQCondition.EQ(DQExpression.Field("ID"), DQExpression.Value(1, x => (int)x * 10)));

            // ExecuteSqlScalar runs the count query built by AsCount; Convert.ToInt32 makes the
            // assertion independent of the numeric type the provider returns.
            Assert.Equal(0, System.Convert.ToInt32(mSession.ExecuteSqlScalar(query.AsCount((IMultiDbEnabled)mSession))));
        }
    }
}
