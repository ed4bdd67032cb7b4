/*
 * Checks session behaviour around triggers, numbering of entity keys per database, reference
 * refresh and collection edits. The tests cover a before-delete trigger firing for a delete by
 * identity alongside queued work, keys numbered from each database's own maximum,
 * RefreshDependency clearing a reference field, and the IList indexer on an attached collection.
 * The constructor recreates four tables in the default database. mSecondDb sets up a second Dmo
 * database once and yields its number, and Save runs work in a session on a given database number
 * and commits it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.Utils.Data;
using Xunit;

namespace Rallevex.Tests.Orm
{
    [MapToTable("OrmFaultNote")]
    public class OrmFaultNote
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    [MapToTable("OrmFaultInvoice")]
    public class OrmFaultInvoice
    {
        public int ID { get; set; }
        /// <summary>
        /// Nullable, so that the refresh test can clear the join value.
        /// </summary>
        public int? CustomerID { get; set; }

        [ReferenceTo(typeof(OrmCustomer), "Name")]
        [Join("CustomerID", "ID")]
        public string CustomerName { get; set; }
    }

    /// <summary>Sessions and triggers; entity keys of connection-string sessions.</summary>
    [Collection("Database")]
    public class SessionFaultTests
    {
        /// <summary>
        /// Records the Name of each note passed to the trigger, so a test can check which deletes
        /// fired it.
        /// </summary>
        private sealed class Seen : IBeforeTrigger
        {
            public readonly List<string> Names = new List<string>();

            public void OnBefore(TriggerContext context)
            {
                Names.Add(((OrmFaultNote)context.Dmo).Name);
            }
        }

        // A second Dmo database, set up once for the process: Dmo holds at most eight.
        private static readonly Lazy<int> mSecondDb = new Lazy<int>(() =>
        {
            // Lazy runs this at most once for all tests. The value returned by Dmo.Init is the
            // database number that Save passes to Dmo.NewSession.
            string connectionString = Database.ConnectionString("SessionFault2");
            using (ISqlUtil sqlUtil = new SqlUtil(connectionString))
                Dmo.CreateTables(sqlUtil, new[] { typeof(OrmNote) });
            return Dmo.Init(DbFactory.GetDmoSettings(DmoSettingsType.Direct, connectionString, DbProviderType.SqlClient));
        });

        public SessionFaultTests()
        {
            OrmDb.Tables(typeof(OrmFaultNote), typeof(OrmFaultInvoice), typeof(OrmCustomer), typeof(OrmNote));
        }

        /// <summary>
        /// Commit runs only if the work returns normally; otherwise the session is disposed without
        /// committing. Number 0 is used here for the default database.
        /// </summary>
        private static void Save(int db, Action<IDmoSessionWithTransaction> work)
        {
            using (IDmoSessionWithTransaction session = Dmo.NewSession(db))
            {
                work(session);
                session.Commit();
            }
        }

        [Fact]
        public void DeleteByIdWithATriggerKeepsTheQueuedWork()
        {
            Seen seen = new Seen();
            seen.RegisterBeforeDelete(typeof(OrmFaultNote));
            OrmDb.Insert(new OrmFaultNote { ID = 1, Name = "a" });

            Save(0, s =>
            {
                s.AddNew(new OrmFaultNote { ID = 2, Name = "b" });
                // Note 1 is deleted by identity alone, yet the trigger is expected to see its Name
                // "a", while the queued AddNew of note 2 must still be saved.
                s.Delete(new DmoIdentity(typeof(OrmFaultNote), 1));
            });

            Assert.Equal(new[] { "a" }, seen.Names);
            Assert.Null(Dmo.Load(typeof(OrmFaultNote), 1));
            Assert.Equal("b", ((OrmFaultNote)Dmo.Load(typeof(OrmFaultNote), 2)).Name);
        }

        [Fact]
        public void EachDatabaseNumbersItsOwnEntityKeys()
        {
            int second = mSecondDb.Value;
            OrmDb.Insert(new OrmNote { Text = "first database" });
            // An EntityKey combines OrmNote's type ID with number 1000, and ToInt64 gives the
            // single value stored in the ID column.
            EntityKey taken = new EntityKey(DmoTypeIDAttribute.GetID(typeof(OrmNote)), 1000);
            Save(second, s => s.ExecuteSqlNonQuery("insert into OrmNote (ID, Text) values (%1, 'old')", "%1", taken.ToInt64()));

            OrmNote note = new OrmNote { Text = "new" };
            Save(second, s => s.Insert(note));

            // The default database already holds one note, but the second database's highest
            // number is 1000, so the new key there is 1001.
            Assert.Equal(1001, note.ID.No);
        }

        /// <summary>A database holding OrmNote rows up to the key number maxNo, reached by its connection string.</summary>
        private static string NoteDb(string name, long maxNo)
        {
            string connectionString = Database.ConnectionString(name);
            using (ISqlUtil sqlUtil = new SqlUtil(connectionString))
            {
                Dmo.CreateTables(sqlUtil, new[] { typeof(OrmNote) });
                // Stores one note whose key number is maxNo, which sets the starting point for
                // numbering in that database.
                sqlUtil.ExecuteNonQuery("insert into OrmNote (ID, Text) values (%1, 'old')", "%1", new EntityKey(DmoTypeIDAttribute.GetID(typeof(OrmNote)), maxNo).ToInt64());
            }
            return connectionString;
        }

        [Fact]
        public void ConnectionStringSessionsNumberKeysPerDatabase()
        {
            OrmNote inC = new OrmNote { Text = "c" }, inD = new OrmNote { Text = "d" };
            foreach (var pair in new[] { Tuple.Create(NoteDb("SessionFaultC", 2), inC), Tuple.Create(NoteDb("SessionFaultD", 20), inD) })
            {
                using (IDmoSessionWithTransaction session = Dmo.NewSession(pair.Item1))
                {
                    session.Insert(pair.Item2);
                    session.Commit();
                }
            }

            // Database C holds number 2 and database D holds number 20, so the new keys are 3 and
            // 21.
            Assert.Equal(3, inC.ID.No);
            Assert.Equal(21, inD.ID.No);
        }

        [Fact]
        public void RefreshDependencyClearsAReferenceWithoutARow()
        {
            OrmDb.Insert(new OrmCustomer { ID = 2, Name = "Bob" }, new OrmFaultInvoice { ID = 1, CustomerID = 2 });
            OrmFaultInvoice invoice = (OrmFaultInvoice)Dmo.Load(typeof(OrmFaultInvoice), 1);
            Assert.Equal("Bob", invoice.CustomerName);

            invoice.CustomerID = null;
            // With CustomerID null, no customer row matches the join, so the refreshed
            // CustomerName is expected to be null.
            Dmo.RefreshDependency(invoice, "CustomerID");

            Assert.Null(invoice.CustomerName);
        }

        [Fact]
        public void ListSetterReplacesTheItemAndSavesIt()
        {
            OrmDb.Insert(new OrmCustomer { ID = 1, Name = "Ann" });
            DmoCollection<OrmCustomer> customers = new DmoCollection<OrmCustomer>();
            Save(0, s =>
            {
                s.Fill(customers, new DmoQuery(typeof(OrmCustomer)));
                IList<OrmCustomer> list = customers;
                // Writing through the IList indexer replaces Ann with Bob. The commit must then
                // delete Ann and insert Bob, leaving only Bob.
                list[0] = new OrmCustomer { ID = 2, Name = "Bob" };
                Assert.Equal("Bob", list.Single().Name);
                s.AttachDmoCollection(customers);
            });

            using (IDmoSessionWithTransaction session = Dmo.NewSession(SessionBehaviors.NoTransaction))
            {
                Assert.Equal(new[] { "Bob" }, session.ExecuteList(new DmoQuery(typeof(OrmCustomer))).Cast<OrmCustomer>().Select(x => x.Name));
            }
        }
    }
}
