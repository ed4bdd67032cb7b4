// Example of the Dmo ORM (Rallevex.EnterpriseServices.DomainObjects2) on SQL Server: declares a Dmo class, creates its
// table, saves, loads and queries, and prints what came back.
// Start: mono OrmExample.exe "Data Source=127.0.0.1,14330;Initial Catalog=Example;User ID=sa;Password=x"
using System;
using System.Collections;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.Utils.Data;

namespace OrmExample
{
    /// <summary>
    /// The SQL statements below name this table, ExampleCustomer, directly, and the DQuery text
    /// names the class as OrmExample.Customer, so renaming either one means changing those strings
    /// too.
    /// </summary>
    [MapToTable("ExampleCustomer")]
    public class Customer
    {
        public int ID { get; set; }
        /// <summary>
        /// Sets the Name column's length to 50; the sample names are well under it.
        /// </summary>
        [DbColumn(Length = 50)]
        public string Name { get; set; }
        public decimal Credit { get; set; }
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: OrmExample.exe <SQL Server connection string>");
                return 2;
            }
            // Dmo.Init returns an int handle for these settings, and each later NewSession and
            // Load call passes it back.
            IDmoSettings settings = DbFactory.GetDmoSettings(DmoSettingsType.Direct, args[0], DbProviderType.SqlClient);
            int db = Dmo.Init(settings);
            using (ISqlUtil sqlUtil = settings.CreateSqlUtil())
            {
                // The table is updated through its own ISqlUtil, which is disposed before any
                // session opens.
                Dmo.UpdateTables(sqlUtil, new[] { typeof(Customer) });
            }

            using (IDmoSessionWithTransaction session = Dmo.NewSession(db))
            {
                // Deleting first means each run starts from exactly these three rows, and a second
                // run does not insert the same IDs again; the delete and the inserts take effect
                // together at Commit.
                session.ExecuteSqlNonQuery("delete from ExampleCustomer");
                session.Insert(new Customer { ID = 1, Name = "Ann", Credit = 120m });
                session.Insert(new Customer { ID = 2, Name = "Bob", Credit = 80m });
                session.Insert(new Customer { ID = 3, Name = "Cy", Credit = 200m });
                session.Commit();
            }

            // Loads by the value 2, expecting the customer inserted with ID 2 (Bob, credit 80).
            Customer bob = (Customer)Dmo.Load(db, typeof(Customer), 2);
            Console.WriteLine("loaded: " + bob.ID + " " + bob.Name + " " + bob.Credit);

            // This session only reads, and it is opened with SessionBehaviors.NoTransaction.
            using (IDmoSessionWithTransaction session = Dmo.NewSession(db, SessionBehaviors.NoTransaction))
            {
                DmoQuery query = new DmoQuery(typeof(Customer));
                // With the rows above, Credit > 100 keeps Ann (120) and Cy (200) and drops Bob
                // (80).
                query.Where.Conditions.Add(DQCondition.GreaterThan("Credit", 100m));
                query.OrderBy.Expressions.Add(DQOrderByExpression.Create("Name", false));
                foreach (Customer customer in session.ExecuteList(query))
                {
                    Console.WriteLine("credit over 100: " + customer.Name + " " + customer.Credit);
                }

                // With the three rows above, the sum is 120 + 80 + 200 = 400.
                DQueryDom total = DQueryDom.Parse("select sum(c.Credit) from [OrmExample.Customer] as c");
                Console.WriteLine("total credit: " + session.ExecuteScalar(total));
            }
            return 0;
        }
    }
}
