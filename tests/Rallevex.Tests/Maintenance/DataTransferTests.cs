/*
 * Exercises DataTransfer, which reads rows from a data source, builds each output row from its
 * transfer columns and hands that row to a destination. The in-memory tests use RowsDestination to
 * capture what reaches the destination, and they check column mapping, value conversion, computed
 * columns, validation, error counts and progress events. The database tests run the same pipeline
 * into a SQL table and read it back, either row by row through DbTableDestination or through
 * SqlBulkCopyDestination. A transfer is constructed with a source and a destination, given columns
 * by hand or through AutoCreateMappedColumns, given its handlers, and only then run with Transfer.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.EnterpriseServices.DBMaintains;
using Rallevex.Utils.Data;
using Xunit;

namespace Rallevex.Tests.Maintenance
{
    /// <summary>A transfer destination that keeps the rows' values.</summary>
    internal sealed class RowsDestination : IDataTransferDestination
    {
        /// <summary>
        /// One array per written row, in the order Write was called.
        /// </summary>
        public readonly List<object[]> Rows = new List<object[]>();

        /// <summary>
        /// Open, Close and Dispose do nothing, so the tests see only the rows passed to Write.
        /// </summary>
        public void Open()
        {
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Copies the row's values in dictionary order, which here follows the transfer's columns,
        /// so the arrays can be compared by position.
        /// </summary>
        public void Write(OrderedDictionary row)
        {
            object[] values = new object[row.Count];
            row.Values.CopyTo(values, 0);
            Rows.Add(values);
        }
    }

    public class DataTransferRuleTests
    {
        /// <summary>
        /// Source rows: qty_text has the caption Qty, Extra has no destination column, and row B
        /// has a null qty_text.
        /// </summary>
        private static DataTable Source()
        {
            DataTable table = new DataTable("Src");
            table.Columns.Add("Code", typeof(string));
            table.Columns.Add("qty_text", typeof(string)).Caption = "Qty";
            table.Columns.Add("Extra", typeof(string));
            table.Rows.Add("A", "12", "x");
            table.Rows.Add("B", null, "y");
            return table;
        }

        /// <summary>
        /// Destination: Quantity is defined with Qty, which matches the source caption, and Missing
        /// matches no source column.
        /// </summary>
        private static TableDef Destination()
        {
            TableDef table = new TableDef("Dst");
            table.Columns.Add(new ColumnDef("Code", MetaType.CreateDefault(typeof(string))));
            table.Columns.Add(new ColumnDef("Quantity", "Qty", MetaType.CreateDefault(typeof(int))));
            table.Columns.Add(new ColumnDef("Missing", MetaType.CreateDefault(typeof(string))));
            return table;
        }

        [Fact]
        public void MappedColumnsFollowNamesThenDisplayNamesAndConvertTheValue()
        {
            DataTable source = Source();
            RowsDestination dest = new RowsDestination();
            DataTransfer transfer = new DataTransfer(new DataTableDataSource(source), dest);

            // Code maps by name, and Quantity maps through Qty to the qty_text caption. Missing
            // gets no transfer column and Extra is not carried.
            transfer.AutoCreateMappedColumns(DataTableParser.Parse(source), Destination());
            transfer.Transfer();

            Assert.Equal(new[] { "Code", "Quantity" }, transfer.Columns.Select(c => c.Column));
            Assert.Equal("qty_text", ((MappedColumn)transfer.Columns["Quantity"]).SourceColumn);
            // The text "12" is converted to the int 12, and the null qty_text arrives as
            // DBNull.Value.
            Assert.Equal(new[] { new object[] { "A", 12 }, new object[] { "B", DBNull.Value } }, dest.Rows);
            Assert.Equal(2, transfer.TransferdRowCount);
            Assert.Equal(0, transfer.ErrorRowCount);
        }

        [Fact]
        public void ComputedColumnTakesTheHandlersResultOrNull()
        {
            // Only the computed column is added, so each output row holds a single value.
            ComputColumn label = new ComputColumn("Label");
            label.ColumnComputing += (s, e) =>
            {
                // The handler reads source columns by name. For row B it leaves Result unset, and
                // the destination gets DBNull.Value.
                if ((string)e.DataRow["Extra"] == "x")
                    e.Result = e.DataRow["Code"] + "-" + e.DataRow["Extra"];
            };
            RowsDestination dest = new RowsDestination();
            DataTransfer transfer = new DataTransfer(new DataTableDataSource(Source()), dest);
            transfer.Columns.Add(label);

            transfer.Transfer();

            Assert.Equal(new[] { new object[] { "A-x" }, new object[] { DBNull.Value } }, dest.Rows);
        }

        [Fact]
        public void RowsRejectedByValidationAreCountedAndReported()
        {
            RowsDestination dest = new RowsDestination();
            DataTransfer transfer = new DataTransfer(new DataTableDataSource(Source()), dest);
            transfer.AutoCreateMappedColumns(DataTableParser.Parse(Source()), Destination());
            // The validation row is indexed by destination column names, so Quantity holds the
            // converted value, which is DBNull.Value for row B.
            transfer.ValidingDataRow += (s, e) =>
            {
                if (e.DataRow["Quantity"] == DBNull.Value)
                {
                    e.InValid = true;
                    e.Description = "no quantity";
                }
            };
            List<string> reported = new List<string>();
            // A rejected row reaches InvalidDataRow with the description set during validation,
            // and it is not written.
            transfer.InvalidDataRow += (s, e) => reported.Add(e.DataRow["Code"] + ": " + e.Description);

            transfer.Transfer();

            Assert.Equal(new[] { new object[] { "A", 12 } }, dest.Rows);
            Assert.Equal(new[] { "B: no quantity" }, reported);
            // TransferdRowCount counts every row read, rejected ones included: 2 rows with 1
            // rejected give 2 and 1.
            Assert.Equal(2, transfer.TransferdRowCount);
            Assert.Equal(1, transfer.ErrorRowCount);
        }

        [Fact]
        public void InvalidValueFromAColumnRejectsOnlyThatRow()
        {
            ComputColumn code = new ComputColumn("Code");
            // An InValidValueException thrown while computing a value rejects row A, with the
            // exception message as its Description. Row B is still computed and written.
            code.ColumnComputing += (s, e) =>
            {
                if ((string)e.DataRow["Code"] == "A")
                    throw new InValidValueException("bad code A");
                e.Result = e.DataRow["Code"];
            };
            RowsDestination dest = new RowsDestination();
            DataTransfer transfer = new DataTransfer(new DataTableDataSource(Source()), dest);
            transfer.Columns.Add(code);
            List<InvalidDataRowEventArgs> reported = new List<InvalidDataRowEventArgs>();
            transfer.InvalidDataRow += (s, e) => reported.Add(e);

            transfer.Transfer();

            Assert.Equal(new[] { new object[] { "B" } }, dest.Rows);
            Assert.Equal("bad code A", reported.Single().Description);
            Assert.Equal(1, transfer.ErrorRowCount);
        }

        [Fact]
        public void ProgressIsReportedEveryFiftyRows()
        {
            DataTable table = new DataTable();
            table.Columns.Add("N", typeof(int));
            // 120 rows raise progress at 50 and at 100 only; the last 20 rows raise no further
            // message.
            for (int i = 0; i < 120; i++)
                table.Rows.Add(i);
            DataTransfer transfer = new DataTransfer(new DataTableDataSource(table), new RowsDestination());
            List<string> messages = new List<string>();
            transfer.Progress += (s, e) => messages.Add(e.CurStepMessage);

            transfer.Transfer();

            // Each message carries the running counts of transferred rows and of error rows.
            Assert.Equal(new[] { "转移的总记录数: 50, 错误记录: 0", "转移的总记录数: 100, 错误记录: 0" }, messages);
        }
    }

    [Collection("Database")]
    public class DataTransferDatabaseTests
    {
        private static readonly string ConnectionString = Database.ConnectionString("Maintenance");

        /// <summary>
        /// Builds count rows with Id i, Name "item i" and Price i * 1.5, except that every third
        /// row has a DBNull Price. With count 0 the table only supplies the schema.
        /// </summary>
        private static DataTable Orders(string name, int count)
        {
            DataTable table = new DataTable(name);
            table.Columns.Add("Id", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Price", typeof(decimal));
            for (int i = 1; i <= count; i++)
                table.Rows.Add(i, "item " + i, i % 3 == 0 ? (object)DBNull.Value : i * 1.5m);
            return table;
        }

        /// <summary>
        /// Runs a query with no parameters and returns its first result table.
        /// </summary>
        private static DataTable Select(SqlUtil sqlUtil, string sql)
        {
            return sqlUtil.ExecuteSql(sql, Enumerable.Empty<IDbDataParameter>()).Tables[0];
        }

        [Fact]
        public void DataTableRowsAreInsertedIntoANewTable()
        {
            DataTable source = Orders("XferOrders", 3);
            TableDef table = DataTableParser.Parse(source);
            // Row 3 has a null Price, so the column must allow nulls before the table is built
            // from this definition.
            table.Columns["Price"].AllowNull = true;
            using (SqlUtil sqlUtil = new SqlUtil(ConnectionString))
            {
                DataTransfer transfer = new DataTransfer(new DataTableDataSource(source), new DbTableDestination(table, sqlUtil, true));
                // Source and destination use the same definition, so each column maps onto itself
                // by name.
                transfer.AutoCreateMappedColumns(table, table);
                // The inserts run in a transaction that is committed before the table is read
                // back.
                sqlUtil.BeginTransaction(IsolationLevel.ReadCommitted);
                transfer.Transfer();
                sqlUtil.Commit();

                DataTable back = Select(sqlUtil, "select Id, Name, Price from XferOrders order by Id");
                Assert.Equal(new object[] { 1, "item 1", 1.5m }, back.Rows[0].ItemArray);
                Assert.Equal(new object[] { 3, "item 3", DBNull.Value }, back.Rows[2].ItemArray);
                Assert.Equal(3, back.Rows.Count);
            }
        }

        [Fact]
        public void BackupFileRowsAreRestoredIntoATable()
        {
            // The backup table holds only Id and Name. It is written through the catalog, begin,
            // rows and end sequence.
            DataColumnDef[] cols = { new DataColumnDef("Id", typeof(int)), new DataColumnDef("Name", typeof(string)) };
            System.IO.MemoryStream file = new System.IO.MemoryStream();
            using (DBBackupFileWriter writer = new DBBackupFileWriter(new BackupFileInfo("Shop", 1m, DateTime.Now), file))
            {
                writer.WriteTableCatelog(new[] { "XferRestored" });
                writer.BeginWriteTable("XferRestored", cols);
                writer.WriteRow(new object[] { 1, "Tea" });
                writer.WriteRow(new object[] { 2, "Rice" });
                writer.EndWriteTable();
            }
            // The reader works on a copy of the written bytes.
            DBBackupFileReader reader = new DBBackupFileReader(new System.IO.MemoryStream(file.ToArray()));
            // Reuses the Orders schema and drops Price so the definition matches the two backup
            // columns.
            TableDef table = DataTableParser.Parse(Orders("XferRestored", 0));
            table.Columns.Remove("Price");
            using (SqlUtil sqlUtil = new SqlUtil(ConnectionString))
            {
                DataTransfer transfer = new DataTransfer(new DBBackupFileDataSource(reader, reader.BeginRead("XferRestored"), cols),
                                                         new DbTableDestination(table, sqlUtil, true));
                transfer.AutoCreateMappedColumns(table, table);

                transfer.Transfer();

                DataTable back = Select(sqlUtil, "select Id, Name from XferRestored order by Id");
                Assert.Equal(new object[] { 2, "Rice" }, back.Rows[1].ItemArray);
                Assert.Equal(2, back.Rows.Count);
            }
        }

        [Fact]
        public void FailedInsertRejectsTheRowAndTheTransferGoesOn()
        {
            DataTable source = Orders("XferDup", 3);
            // Row 2 now repeats Id 1, so its insert fails against the primary key added below.
            source.Rows[1]["Id"] = 1;
            TableDef table = DataTableParser.Parse(source);
            table.Columns["Price"].AllowNull = true;
            table.CreateOrAddPrimarKey("Id", null, true);
            using (SqlUtil sqlUtil = new SqlUtil(ConnectionString))
            {
                DataTransfer transfer = new DataTransfer(new DataTableDataSource(source), new DbTableDestination(table, sqlUtil, true));
                transfer.AutoCreateMappedColumns(table, table);
                List<object> rejected = new List<object>();
                // The failed insert is reported as a rejected row and row 3 is still inserted,
                // which leaves 2 rows.
                transfer.InvalidDataRow += (s, e) => rejected.Add(e.DataRow["Name"]);

                transfer.Transfer();

                Assert.Equal(new object[] { "item 2" }, rejected);
                Assert.Equal(1, transfer.ErrorRowCount);
                Assert.Equal(2, Select(sqlUtil, "select Id from XferDup").Rows.Count);
            }
        }

        [Fact]
        public void ReaderRowsAreBulkCopiedInBatches()
        {
            TableDef table = DataTableParser.Parse(Orders("XferBulk", 0));
            // Price is not nullable in the created table, yet every third source row has a null
            // Price.
            table.Columns["Price"].AllowNull = false;
            DataTable source = Orders("XferBulk", 250);
            // The bulk copy's column order is Id, Price, Name, while the definition's order is Id,
            // Name, Price.
            DataColumnDef[] cols = { new DataColumnDef("Id", typeof(int)), new DataColumnDef("Price", typeof(decimal)), new DataColumnDef("Name", typeof(string)) };
            using (SqlUtil sqlUtil = new SqlUtil(ConnectionString))
            using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(ConnectionString))
            {
                sqlUtil.ExecuteNonQuery(SqlGenerator.GenCreateTable(table, sqlUtil));
                con.Open();
                DataTransfer transfer = new DataTransfer(new DataReaderDataSource(source.CreateDataReader()),
                                                         new SqlBulkCopyDestination(con, cols, table));
                transfer.AutoCreateMappedColumns(table, table);
                // Moving Name to the end makes the transfer columns follow the cols order.
                TransferColumn name = transfer.Columns["Name"];
                transfer.Columns.Remove(name);
                transfer.Columns.Add(name);

                transfer.Transfer();

                DataTable back = Select(sqlUtil, "select Id, Name, Price from XferBulk order by Id");
                Assert.Equal(250, back.Rows.Count);
                Assert.Equal(new object[] { 1, "item 1", 1.5m }, back.Rows[0].ItemArray);
                // Row 3's null Price comes back as 0m. Row 250's Price is 250 * 1.5 = 375.
                Assert.Equal(new object[] { 3, "item 3", 0m }, back.Rows[2].ItemArray);
                Assert.Equal(new object[] { 250, "item 250", 375m }, back.Rows[249].ItemArray);
            }
        }

        [Fact]
        public void BulkCopyFailureIsThrownWhenTheTransferEnds()
        {
            TableDef table = DataTableParser.Parse(Orders("XferBulkDup", 0));
            table.CreateOrAddPrimarKey("Id", null, true);
            DataTable source = Orders("XferBulkDup", 2);
            // Row 2 repeats Id 1, which the primary key refuses once the bulk copy reaches the
            // server.
            source.Rows[1]["Id"] = 1;
            source.Rows[1]["Price"] = 1m;
            DataColumnDef[] cols = { new DataColumnDef("Id", typeof(int)), new DataColumnDef("Name", typeof(string)), new DataColumnDef("Price", typeof(decimal)) };
            using (SqlUtil sqlUtil = new SqlUtil(ConnectionString))
            using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(ConnectionString))
            {
                sqlUtil.ExecuteNonQuery(SqlGenerator.GenCreateTable(table, sqlUtil));
                con.Open();
                DataTransfer transfer = new DataTransfer(new DataTableDataSource(source), new SqlBulkCopyDestination(con, cols, table));
                transfer.AutoCreateMappedColumns(table, table);

                // The server's refusal is thrown out of Transfer, and TransferdRowCount still
                // counts both rows read.
                Assert.Throws<System.Data.SqlClient.SqlException>(() => transfer.Transfer());
                Assert.Equal(2, transfer.TransferdRowCount);
            }
        }
    }
}
