/*
 * Tests of key generation and column mapping. Covered are identity keys read back after insert,
 * entity keys numbered within their class, the row version check against stale updates, NullValue
 * storage, MapTo column names, and insert-or-update falling back to an update on a unique key
 * violation. The entity classes declared here are also used by ErrorPathTests. The constructor
 * creates their tables before each test.
 */
using System;
using System.Collections;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;
using Xunit;

namespace Rallevex.Tests.Orm
{
    [MapToTable("OrmTicket")]
    [KeyField("No", KeyGenType.identity)]
    public class OrmTicket
    {
        public int No { get; set; }
        public string Title { get; set; }
    }

    [DmoTypeID(64, 7)]
    [MapToTable("OrmNote")]
    [KeyField("ID", KeyGenType.entityKey)]
    public class OrmNote
    {
        public EntityKey ID { get; set; }
        public string Text { get; set; }
    }

    [MapToTable("OrmStock")]
    public class OrmStock
    {
        public int ID { get; set; }
        /// <summary>
        /// Starts at -1 before insert; the tests show the insert sets 0 and an update raises it to
        /// 1.
        /// </summary>
        [RowVersion]
        public int Version { get; set; } = -1;
        /// <summary>
        /// A Shelf of 0 is stored as NULL and read back as 0.
        /// </summary>
        [NullValue(0)]
        public int Shelf { get; set; }
        [MapTo("StockLabel")]
        public string Label { get; set; }
    }

    [Collection("Database")]
    public class KeyTests
    {
        public KeyTests()
        {
            OrmDb.Tables(typeof(OrmTicket), typeof(OrmNote), typeof(OrmStock));
        }

        [Fact]
        public void IdentityKeyIsReadBackAfterInsert()
        {
            OrmTicket first = new OrmTicket { Title = "a" };
            OrmTicket second = new OrmTicket { Title = "b" };
            OrmDb.Insert(first, second);

            // Two inserts in a row get consecutive identity values.
            Assert.Equal(first.No + 1, second.No);
            using (IDmoSessionWithTransaction session = Dmo.NewSession(SessionBehaviors.NoTransaction))
            {
                // Loads by a PropertyHash keyed by the key field's name, "No".
                Assert.Equal("b", ((OrmTicket)session.Load(new DmoIdentity(typeof(OrmTicket), new PropertyHash(1) { { "No", second.No } }))).Title);
            }
        }

        [Fact]
        public void EntityKeysAreNumberedInTheirClassAndLoadByKey()
        {
            OrmNote first = new OrmNote { Text = "x" };
            OrmNote second = new OrmNote { Text = "y" };
            OrmDb.Insert(first, second);

            Assert.Equal(typeof(OrmNote), second.ID.EntityClass);
            Assert.Equal(first.ID.No + 1, second.ID.No);
            Assert.Equal("y", ((OrmNote)Dmo.Load(second.ID)).Text);
        }

        [Fact]
        public void RowVersionRejectsAStaleUpdate()
        {
            OrmStock stock = new OrmStock { ID = 1, Label = "L" };
            OrmDb.Insert(stock);
            Assert.Equal(0, stock.Version);
            // Loaded while the stored version is 0; after the update below the row is at 1, so an
            // update through this copy is stale.
            OrmStock stale = (OrmStock)Dmo.Load(typeof(OrmStock), 1);

            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                session.Update(stock);
                session.Commit();
            }
            Assert.Equal(1, stock.Version);

            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                Assert.Throws<OptimizerLockException>(() => session.Update(stale));
            }
        }

        [Fact]
        public void NullValueIsStoredAsNullAndMapToNamesTheColumn()
        {
            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                session.Insert(new OrmStock { ID = 2, Shelf = 0, Label = "empty" });
                session.Insert(new OrmStock { ID = 3, Shelf = 4, Label = "four" });
                // Raw SQL uses the mapped column name StockLabel, and only the Shelf = 0 row
                // matches "is null".
                Assert.Equal("empty", session.ExecuteSqlScalar("select StockLabel from OrmStock where Shelf is null"));
                Assert.Equal(0, ((OrmStock)session.Load(new DmoIdentity(typeof(OrmStock), 2))).Shelf);
                session.Commit();
            }
        }

        [Fact]
        public void InsertOrUpdateUpdatesOnAUniqueKeyViolation()
        {
            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                // Row 5 does not exist yet, so this call inserts.
                session.AddInsertOrUpdate(new OrmStock { ID = 5, Version = -1, Label = "new" });
                session.Commit();
            }

            OrmStock dup = new OrmStock { ID = 5, Version = 0, Label = "changed" };
            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                // ID 5 now exists, so the insert hits a unique key violation and the row is
                // updated instead; Version 0 matches the stored row.
                session.AddInsertOrUpdate(dup);
                session.Commit();
            }
            Assert.Equal("changed", ((OrmStock)Dmo.Load(typeof(OrmStock), 5)).Label);

            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                // A raw insert of the existing ID shows the database error is reported as
                // SqlUtilError.UniqueKeyViolation.
                SqlUtilException e = Assert.Throws<SqlUtilException>(() => session.ExecuteSqlNonQuery("insert into OrmStock (ID, Version) values (5, 0)"));
                Assert.Equal(SqlUtilError.UniqueKeyViolation, e.DbError);
            }
        }
    }
}
