/*
 * Compares table definitions taken from classes, from the live database and from result sets, and
 * exercises schema maintenance. The tests cover Dmo.UpdateTables writing its script to a
 * StringBuilder, TestDB truncating and dropping tables, and the DataSet and DataReader parsers.
 * OrmGrow and OrmGrown share the table OrmGrow; OrmGrown gives Name a length of 100 and adds a
 * nullable Qty, so updating to it needs an alter.
 */
using System.Data;
using System.Linq;
using System.Text;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Xunit;

namespace Rallevex.Tests.Orm
{
    [MapToTable("OrmGrow")]
    public class OrmGrow
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    [MapToTable("OrmGrow")]
    public class OrmGrown
    {
        public int ID { get; set; }
        [DbColumn(Length = 100)]
        public string Name { get; set; }
        public int? Qty { get; set; }
    }

    [Collection("Database")]
    public class SchemaTests
    {
        private static ISqlUtil SqlUtil()
        {
            return OrmDb.Instance.CreateSqlUtil();
        }

        [Fact]
        public void UpdateTablesAltersAChangedClassOnceAndKeepsItsRows()
        {
            OrmDb.Tables(typeof(OrmGrow));
            OrmDb.Insert(new OrmGrow { ID = 1, Name = "a" });

            StringBuilder first = new StringBuilder();
            StringBuilder second = new StringBuilder();
            using (ISqlUtil sqlUtil = SqlUtil())
            {
                // Each StringBuilder collects the script of one run. The first run must contain an
                // alter table. The second run must be empty, because the table already matches
                // OrmGrown.
                Dmo.UpdateTables(sqlUtil, new[] { typeof(OrmGrown) }, first);
                Dmo.UpdateTables(sqlUtil, new[] { typeof(OrmGrown) }, second);
            }

            Assert.Contains("alter table", first.ToString().ToLowerInvariant());
            Assert.Equal("", second.ToString());
            OrmGrown grown = (OrmGrown)Dmo.Load(typeof(OrmGrown), 1);
            Assert.Equal("a", grown.Name);
            // The row inserted before the alter keeps its Name, and the added nullable column
            // reads as null.
            Assert.Null(grown.Qty);
        }

        [Fact]
        public void TestDBTruncatesAndDropsTheTablesOfClasses()
        {
            OrmDb.Tables(typeof(OrmTicket));
            OrmDb.Insert(new OrmTicket { Title = "a" }, new OrmTicket { Title = "b" });

            // After truncation, the first insert is expected to get No 1 and to be the only row.
            TestDB.TruncateTables(OrmDb.Instance, typeof(OrmTicket));
            OrmTicket next = new OrmTicket { Title = "c" };
            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                session.Insert(next);
                Assert.Equal(1, session.ExecuteSqlScalar("select count(*) from OrmTicket"));
                session.Commit();
            }
            Assert.Equal(1, next.No);

            TestDB.DropTables(OrmDb.Instance, typeof(OrmTicket));
            // The dictionary parser reads the live schema, so a dropped table must be gone from
            // its Tables.
            Assert.False(DbFactory.GetDictionaryParser(DbProviderType.SqlClient).Parse(OrmDb.Instance.ConnectionString).Tables.Contains("OrmTicket"));
        }

        [Fact]
        public void ClassAndLiveTableGiveTheSameDdl()
        {
            OrmDb.Tables(typeof(OrmCustomer));

            TableDef fromClass = DomainObjectParser.Parse(new[] { typeof(OrmCustomer) }).Tables["OrmCustomer"];
            TableDef live = DbFactory.GetDictionaryParser(DbProviderType.SqlClient).Parse(OrmDb.Instance.ConnectionString).Tables["OrmCustomer"];

            // PPrint renders both definitions, so equal strings mean the table created from the
            // class matches its mapping.
            Assert.Equal(PPrint.ToString(fromClass), PPrint.ToString(live));
        }

        [Fact]
        public void ResultSetsParseIntoTables()
        {
            OrmDb.Tables(typeof(OrmCustomer));
            using (ISqlUtil sqlUtil = SqlUtil())
            {
                DataSet ds = sqlUtil.ExecuteSql("select ID, Name from OrmCustomer", Enumerable.Empty<IDbDataParameter>());
                // The result set holds one table, whose columns appear in select order.
                TableDef fromDataSet = DataSetParser.Parse(ds).Tables.Single();
                Assert.Equal(new[] { "ID", "Name" }, fromDataSet.Columns.Select(x => x.PhyName));

                DataTable table = ds.Tables[0];
                // Setting PrimaryKey lets the reader's schema mark ID as a key, which
                // DataReaderParser is expected to report as the single primary-key column.
                table.PrimaryKey = new[] { table.Columns["ID"] };
                using (IDataReader reader = table.CreateDataReader())
                {
                    TableDef fromReader = DataReaderParser.Parse(reader, "R");
                    Assert.Equal(new[] { "ID", "Name" }, fromReader.Columns.Select(x => x.PhyName));
                    Assert.Equal("ID", fromReader.PrimaryKey.Columns.Single());
                }
            }
        }
    }
}
