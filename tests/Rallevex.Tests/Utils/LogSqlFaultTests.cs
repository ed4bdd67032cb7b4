/*
 * Checks edge cases in log archive pruning, SQL timing records and connection string handling. The
 * class joins the "Logging" collection, so it never runs in parallel with the logging tests. The
 * pruning test writes into the current working directory under a unique prefix and deletes
 * everything with that prefix afterwards. The SQL test clears SqlMonitor's private static list by
 * reflection, because that list is process-wide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Rallevex.Utils.Data;
using Rallevex.Utils.Logging;
using Xunit;

namespace Rallevex.Tests.Utils
{
    /// <summary>Runs alone: the timers log through the process-wide Log, and every SQL call feeds SqlMonitor.</summary>
    [Collection("Logging")]
    public class LogSqlFaultTests
    {
        [Fact]
        public void ArchivesOfARelativeLogFileArePruned()
        {
            // The random prefix keeps these files from clashing with other runs and limits the
            // final cleanup to this test's files.
            string name = "u2fault-" + Guid.NewGuid().ToString("N");
            string oldest = name + "-2000-01-01-000000.log.gz";
            string older = name + "-2000-01-02-000000.log.gz";
            // Two existing archives with early timestamps; the test expects only the older one to
            // be removed.
            File.WriteAllText(oldest, "");
            File.WriteAllText(older, "");
            try
            {
                using (var handler = new FileLogHandler(name + ".log", 10, 2))
                {
                    // The message is longer than ten bytes, the size passed to the handler, which
                    // is meant to trigger a rollover and archive pruning.
                    handler.OnLog(new LogRecord("", LogLevel.Info, "more than ten bytes"));
                    // Pruning may finish after OnLog returns, so this polls every 100 ms for up to
                    // about 10 seconds.
                    for (int i = 0; i < 100 && File.Exists(oldest); i++)
                        Thread.Sleep(100);
                }

                Assert.False(File.Exists(oldest));
                Assert.True(File.Exists(older));
            }
            finally
            {
                foreach (string file in Directory.GetFiles(".", name + "*"))
                    File.Delete(file);
            }
        }

        [Fact]
        public void SlowestQueriesKeepFasterOnesWhileThereIsRoom()
        {
            // Earlier database tests leave their queries in the list.
            ((LinkedList<SqlExecutingRec>)typeof(SqlMonitor)
                .GetField("mSlowestQueries", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            // The queries start 40 ms apart and end together, so they take about 80, 40 and 0 ms;
            // with room in the list, all three are expected, slowest first.
            SqlExecutingRec slow = SqlMonitor.StartExecute(0, "slow");
            Thread.Sleep(40);
            SqlExecutingRec mid = SqlMonitor.StartExecute(0, "mid");
            Thread.Sleep(40);
            SqlExecutingRec fast = SqlMonitor.StartExecute(0, "fast");
            SqlMonitor.EndExecute(slow);
            SqlMonitor.EndExecute(mid);
            SqlMonitor.EndExecute(fast);

            Assert.Equal(new[] { "slow", "mid", "fast" }, SqlMonitor.SlowestQueries().Select(x => x.Sql));
        }

        [Fact]
        public void ConnectionStringsReadIntegratedSecurityUidAndSpacedKeys()
        {
            // Both Integrated Security=SSPI and Trusted_Connection=yes are expected to become
            // Integrated Security=SSPI in the OLE DB string.
            Assert.Contains("Integrated Security=SSPI;", ConnectionStringUtil.SqlClientToOleDb("Server=.;Integrated Security=SSPI"));
            Assert.Contains("Integrated Security=SSPI;", ConnectionStringUtil.SqlClientToOleDb("Server=.;Trusted_Connection=yes"));
            Assert.Contains("UID=sa;", ConnectionStringUtil.SqlClientToOleDb("Server=.;UID=sa;PWD=x"));
            // Spaces around the key and value, and a trailing semicolon, are expected to be
            // trimmed, and Database is expected to map to Initial Catalog.
            Assert.Contains("Initial Catalog=App;", ConnectionStringUtil.SqlClientToOleDb("Server=.; Database = App; "));

            // "User ID", which contains a space, is expected to fill UserID.
            SqlConnectionString parsed = SqlConnectionString.Parse("Server=.; Database=App; User ID=sa; Password=x");
            Assert.Equal("App", parsed.Database);
            Assert.Equal("sa", parsed.UserID);
        }
    }
}
