/*
 * Round-trips tables through a backup file. WriteOrders writes a catalog of two tables, "Orders"
 * with the given rows and "Empty" with none, and each test reads the file back with
 * DBBackupFileReader or a DBBackupFileDataSource over it. Reading goes one table at a time:
 * BeginRead gives the column definitions, ReadNextRow gives rows until it returns null, and
 * EndRead ends that table. Each test works on its own temp file, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Rallevex.EnterpriseServices.DBMaintains;
using Rallevex.Utils;
using Xunit;

namespace Rallevex.Tests.Maintenance
{
    public class BackupFileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own file;
        /// GetTempFileName creates it empty.
        /// </summary>
        private readonly string mFile = Path.GetTempFileName();

        private static readonly DataColumnDef[] Columns =
        {
            new DataColumnDef("Id", typeof(int)),
            new DataColumnDef("Name", typeof(string)),
            new DataColumnDef("Price", typeof(decimal)),
            new DataColumnDef("Made", typeof(DateTime)),
        };

        public void Dispose()
        {
            File.Delete(mFile);
        }

        private void WriteOrders(params object[][] rows)
        {
            // The header (database name, version, backup time) is given at construction, and the
            // writer is disposed before any reader opens the same path.
            using (DBBackupFileWriter writer = new DBBackupFileWriter(new BackupFileInfo("Shop", 3m, new DateTime(2026, 1, 2, 3, 4, 5)), mFile))
            {
                // The catalog comes first and names every table that follows; a table named here
                // but never written makes the reader's constructor throw, as
                // FileWithATableNeverWrittenIsRejected shows.
                writer.WriteTableCatelog(new[] { "Orders", "Empty" });
                writer.BeginWriteTable("Orders", Columns);
                foreach (object[] row in rows)
                {
                    writer.WriteRow(row);
                }
                writer.EndWriteTable();
                // A table with a column and no rows: reading it yields null at once.
                writer.BeginWriteTable("Empty", new[] { new DataColumnDef("X", typeof(long)) });
                writer.EndWriteTable();
            }
        }

        [Fact]
        public void TableRowsAndColumnsReadBack()
        {
            WriteOrders(new object[] { 1, "Tea", 1.5m, new DateTime(2024, 3, 5) },
                        new object[] { 2, null, DBNull.Value, new DateTime(2024, 3, 6, 7, 8, 9) });

            using (DBBackupFileReader reader = new DBBackupFileReader(mFile))
            {
                Assert.Equal(new[] { "Orders", "Empty" }, reader.GetTables());
                Assert.Equal("Shop", reader.FileInfo.DataBaseName);
                Assert.Equal(3m, reader.FileInfo.DataBaseVersion);
                Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), reader.FileInfo.BackupTime);

                DataColumnDef[] cols = reader.BeginRead("Orders");
                Assert.Equal(new[] { "Id", "Name", "Price", "Made" }, Array.ConvertAll(cols, c => c.Name));
                Assert.Equal(new[] { typeof(int), typeof(string), typeof(decimal), typeof(DateTime) }, Array.ConvertAll(cols, c => c.Type));
                Assert.Equal(new object[] { 1, "Tea", 1.5m, new DateTime(2024, 3, 5) }, reader.ReadNextRow());
                Assert.Equal(new object[] { 2, DBNull.Value, DBNull.Value, new DateTime(2024, 3, 6, 7, 8, 9) }, reader.ReadNextRow());
                // Null marks the end of the table's rows; it is not a row.
                Assert.Null(reader.ReadNextRow());
                reader.EndRead();

                Assert.Equal("X", reader.BeginRead("Empty")[0].Name);
                Assert.Null(reader.ReadNextRow());
                reader.EndRead();
            }
        }

        [Fact]
        public void RowValuesOfMscorlibValueTypesReadBackAndOthersAreRefused()
        {
            // TimeSpan and the enum DateTimeKind are written and read back, but the Uri in the
            // second row, though written without error, is refused when read.
            WriteOrders(new object[] { 1, "Tea", TimeSpan.FromMinutes(5), DateTimeKind.Utc },
                        new object[] { 2, "Cup", new Uri("http://example.org/"), DBNull.Value });

            using (DBBackupFileReader reader = new DBBackupFileReader(mFile))
            {
                reader.BeginRead("Orders");
                Assert.Equal(new object[] { 1, "Tea", TimeSpan.FromMinutes(5), DateTimeKind.Utc }, reader.ReadNextRow());
                // The first row reads back whole; the second fails as a RallevexLibException
                // wrapping a SerializationException.
                Assert.IsType<SerializationException>(Assert.Throws<RallevexLibException>(() => reader.ReadNextRow()).InnerException);
            }
        }

        [Fact]
        public void DataSourceGivesTheAskedColumnsByName()
        {
            WriteOrders(new object[] { 7, "Tea", 1.5m, DBNull.Value });
            // The reader is not in a using: the source is given a reader on which BeginRead has
            // already been called, and the reader is closed only after the source is disposed.
            DBBackupFileReader reader = new DBBackupFileReader(mFile);
            DataColumnDef[] inFile = reader.BeginRead("Orders");
            // Wanted columns come in their own order, not the file's: for the row (7, "Tea", 1.5,
            // DBNull) CurrentRow holds Price = 1.5 then Id = 7, and Name and Made are left out.
            DataColumnDef[] wanted = { new DataColumnDef("Price", typeof(decimal)), new DataColumnDef("Id", typeof(int)) };
            using (DBBackupFileDataSource source = new DBBackupFileDataSource(reader, inFile, wanted))
            {
                source.Open();
                Assert.True(source.Read());
                Assert.Equal(new object[] { "Price", "Id" }, new List<object>(source.CurrentRow.Keys.Cast<object>()));
                Assert.Equal(new object[] { 1.5m, 7 }, new List<object>(source.CurrentRow.Values.Cast<object>()));
                Assert.False(source.Read());
            }
            reader.Close();
        }

        [Fact]
        public void SetVersionRewritesTheDatabaseVersionOnly()
        {
            WriteOrders(new object[] { 1, "Tea", 1.5m, DBNull.Value });

            // SetVersion works on the finished file by path; the name and the rows stay as
            // written.
            DBBackupFileWriter.SetVersion(mFile, 4.25m);

            using (DBBackupFileReader reader = new DBBackupFileReader(mFile))
            {
                Assert.Equal(4.25m, reader.FileInfo.DataBaseVersion);
                Assert.Equal("Shop", reader.FileInfo.DataBaseName);
                reader.BeginRead("Orders");
                Assert.Equal("Tea", reader.ReadNextRow()[1]);
            }
        }

        [Fact]
        public void FileWithATableNeverWrittenIsRejected()
        {
            using (DBBackupFileWriter writer = new DBBackupFileWriter(new BackupFileInfo("Shop", 1m, DateTime.Now), mFile))
            {
                writer.WriteTableCatelog(new[] { "Orders" });
            }

            // The catalog names Orders but no BeginWriteTable follows, so opening the file already
            // fails.
            Assert.Throws<RallevexLibException>(() => new DBBackupFileReader(mFile));
        }

        [Fact]
        public void OtherFilesAreNoBackupFiles()
        {
            // Plain text that is not in the backup format.
            File.WriteAllText(mFile, "Rallevex DataBase Backup, but not a file of it");

            using (FileStream stream = File.OpenRead(mFile))
            {
                // IsDBBackupFile answers false instead of throwing, while the constructor throws
                // IOException for the same file.
                Assert.False(DBBackupFileReader.IsDBBackupFile(stream));
            }
            Assert.Throws<IOException>(() => new DBBackupFileReader(mFile));
        }
    }
}
