/*
 * Checks how a bulk-copy transfer behaves on faults, in one test that shares a table and a
 * connection. First, a backup whose Price column is text goes into a decimal column, and a value
 * that cannot convert rejects only its own row. Next, a transfer whose validation throws must
 * still end the destination's worker thread, which is reached by reflection. Last, a batch the
 * server refuses must make Transfer throw the server's error instead of hanging.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.EnterpriseServices.DBMaintains;
using Rallevex.Utils.Data;
using Xunit;

namespace Rallevex.Tests.Maintenance
{
    [Collection("Database")]
    public class TransferFaultTests
    {
        [Fact]
        public void BackupRowsAreBulkCopiedBadValuesRejectTheirRowDisposeEndsTheWorkerAndARefusedBatchReachesTheCaller()
        {
            // This assembly sees internals, so what a caller of the library sees is checked here.
            Assert.True(typeof(DBBackupFileDataSource).IsPublic && typeof(SqlBulkCopyDestination).IsPublic);
            // Price is a string in the backup but a decimal in the table, so each value is
            // converted on the way.
            DataColumnDef[] cols = { new DataColumnDef("Id", typeof(int)), new DataColumnDef("Name", typeof(string)), new DataColumnDef("Price", typeof(string)) };
            MemoryStream file = new MemoryStream();
            using (DBBackupFileWriter writer = new DBBackupFileWriter(new BackupFileInfo("Shop", 1m, DateTime.Now), file))
            {
                writer.WriteTableCatelog(new[] { "XferFault" });
                writer.BeginWriteTable("XferFault", cols);
                writer.WriteRow(new object[] { 1, "Tea", "1.5" });
                writer.WriteRow(new object[] { 2, "Rice", "twelve" });
                writer.WriteRow(new object[] { 3, "Salt", "3" });
                writer.EndWriteTable();
            }
            DBBackupFileReader reader = new DBBackupFileReader(new MemoryStream(file.ToArray()));
            DataTable rows = new DataTable("XferFault");
            rows.Columns.Add("Id", typeof(int));
            rows.Columns.Add("Name", typeof(string));
            rows.Columns.Add("Price", typeof(decimal));
            rows.Rows.Add(4, "Oil", 2m);
            // The definition, and the table created from it, take their schema from rows. The
            // single Oil row in rows is used by the failing transfer below.
            TableDef table = DataTableParser.Parse(rows);
            string connectionString = Database.ConnectionString("Maintenance");
            using (SqlUtil sqlUtil = new SqlUtil(connectionString))
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                sqlUtil.ExecuteNonQuery(SqlGenerator.GenCreateTable(table, sqlUtil));
                con.Open();
                DataTransfer transfer = new DataTransfer(new DBBackupFileDataSource(reader, reader.BeginRead("XferFault"), cols),
                                                         new SqlBulkCopyDestination(con, cols, table));
                transfer.AutoCreateMappedColumns(table, table);
                List<object> rejected = new List<object>();
                transfer.InvalidDataRow += (s, e) => rejected.Add(e.DataRow["Name"]);

                transfer.Transfer();

                // "twelve" cannot become a decimal, so only Rice is rejected, and Tea and Salt are
                // copied with prices 1.5 and 3.
                Assert.Equal(new object[] { "Rice" }, rejected);
                DataTable back = sqlUtil.ExecuteSql("select Id, Name, Price from XferFault order by Id", Enumerable.Empty<IDbDataParameter>()).Tables[0];
                Assert.Equal(new[] { new object[] { 1, "Tea", 1.5m }, new object[] { 3, "Salt", 3m } }, back.Rows.Cast<DataRow>().Select(r => r.ItemArray));

                // A transfer that fails part way disposes its destination, and that ends the bulk copy's worker thread.
                SqlBulkCopyDestination dest = new SqlBulkCopyDestination(con, cols, table);
                // Reads the private queue and its thread before the transfer starts, so the thread
                // can be checked after the failure.
                object queue = typeof(SqlBulkCopyDestination).GetField("TaskQueue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dest);
                Thread worker = (Thread)typeof(SqlBulkCopyTaskQueue).GetField("mThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(queue);
                DataTransfer failing = new DataTransfer(new DataTableDataSource(rows), dest);
                failing.AutoCreateMappedColumns(table, table);
                // Unlike InValidValueException, this exception does not become a rejected row; it
                // leaves Transfer.
                failing.ValidingDataRow += (s, e) => { throw new InvalidOperationException("stop"); };

                Assert.Throws<InvalidOperationException>(() => failing.Transfer());
                // Join returns true only if the worker ended within five seconds.
                Assert.True(worker.Join(5000));

                // A batch the server refuses (Ids 1 and 3 are there) ends the worker; the producer still gets its
                // queue slots, and Transfer rethrows the server's error. On a task, so a hang fails instead of blocking.
                sqlUtil.ExecuteNonQuery("create unique index IX_XferFault on XferFault (Id)");
                // Ids 1 to 700 include the Ids already in the table, so the server refuses a
                // batch.
                DataTable many = rows.Clone();
                for (int i = 1; i <= 700; i++)
                    many.Rows.Add(i, "Row", 1m);
                DataTransfer refused = new DataTransfer(new DataTableDataSource(many), new SqlBulkCopyDestination(con, cols, table));
                refused.AutoCreateMappedColumns(table, table);
                Task run = Task.Run(() => refused.Transfer());
                // WaitAny returns 0 only if the task finished within ten seconds, and -1 on a
                // timeout.
                Assert.Equal(0, Task.WaitAny(new[] { run }, 10000));
                // The SqlException that reaches the caller carries the server's own error number.
                Assert.Equal(2601, Assert.Throws<SqlException>(() => run.GetAwaiter().GetResult()).Number);
            }
        }
    }
}
