/*
 * Checks two schema behaviours. A view whose DQL carries a literal filter must return only
 * matching rows. Running Dmo.UpdateTables from OrmSized's column types to OrmResized's on their
 * shared table OrmSized must widen Qty from smallint to int, while leaving Count at int and Flag
 * at smallint. Each test recreates the tables it needs.
 */
using System.Collections;
using System.Data;
using System.Linq;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.Utils.Data;
using Xunit;

namespace Rallevex.Tests.Orm
{
    /// <summary>
    /// The literal 15 stays in the view text: Ann (credit 30) passes and Bob (credit 10) does not.
    /// </summary>
    [MapToView("OrmRichView", Definition = "select c.ID, c.Name from [Rallevex.Tests.Orm.OrmCustomer] as c where c.Credit > 15")]
    public class OrmRichView
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    [MapToTable("OrmSized")]
    public class OrmSized
    {
        public int ID { get; set; }
        public short Qty { get; set; }
        public int Count { get; set; }
        public short Flag { get; set; }
    }

    /// <summary>
    /// Maps the same table as OrmSized, with Qty widened to int, Count narrowed to short and Flag
    /// changed to bool.
    /// </summary>
    [MapToTable("OrmSized")]
    public class OrmResized
    {
        public int ID { get; set; }
        public int Qty { get; set; }
        public short Count { get; set; }
        public bool Flag { get; set; }
    }

    /// <summary>View text and schema updates.</summary>
    [Collection("Database")]
    public class SchemaFaultTests
    {
        [Fact]
        public void ViewTextTakesItsLiteralsInline()
        {
            OrmDb.Tables(typeof(OrmCustomer));
            OrmDb.Insert(new OrmCustomer { ID = 1, Name = "Ann", Credit = 30 }, new OrmCustomer { ID = 2, Name = "Bob", Credit = 10 });
            ViewDef view = DomainObjectParser.Parse(new[] { typeof(OrmRichView) }).Views.Single();

            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                session.ExecuteSqlNonQuery(view.Definition);
                IList rows = session.ExecuteList(new DmoQuery(typeof(OrmRichView)));
                Assert.Equal(new[] { "Ann" }, rows.Cast<OrmRichView>().Select(x => x.Name));
            }
        }

        [Fact]
        public void UpdateTablesWidensAnIntegerAndNeverNarrowsOne()
        {
            OrmDb.Tables(typeof(OrmSized));
            using (ISqlUtil sqlUtil = OrmDb.Instance.CreateSqlUtil())
                Dmo.UpdateTables(sqlUtil, new[] { typeof(OrmResized) });

            // The column types are read back from the live database, not from either class.
            TableDef live = DbFactory.GetDictionaryParser(DbProviderType.SqlClient).Parse(OrmDb.Instance.ConnectionString).Tables["OrmSized"];
            Assert.Equal(SqlDbType.Int, live.Columns["Qty"].Meta.SqlDbType);
            Assert.Equal(SqlDbType.Int, live.Columns["Count"].Meta.SqlDbType);
            // Flag keeps smallint even though the class now declares bool.
            Assert.Equal(SqlDbType.SmallInt, live.Columns["Flag"].Meta.SqlDbType);
        }
    }
}
