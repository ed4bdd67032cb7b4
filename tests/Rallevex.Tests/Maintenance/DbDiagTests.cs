/*
 * Checks DbDiag, which scores CPU, memory, IO and network as Green, Yellow or Red from server
 * counters, with Overall the worst of the four. The busy test rewrites the wait-stat and
 * performance-counter views before diagnosing, so each score follows from known numbers.
 */
using Rallevex.EnterpriseServices.DBMaintains;
using Rallevex.Utils.Data;
using Xunit;

namespace Rallevex.Tests.Maintenance
{
    [Collection("Database")]
    public class DbDiagTests
    {
        [Fact]
        public void QuietServerScoresGreen()
        {
            // With untouched counters, every area and Overall score Green.
            DbDiag.Result result = new DbDiag(Database.ConnectionString("MaintDiag")).Diag();

            Assert.Equal(new[] { DbDiag.Score.Green, DbDiag.Score.Green, DbDiag.Score.Green, DbDiag.Score.Green, DbDiag.Score.Green },
                         new[] { result.Cpu, result.Memory, result.Io, result.Network, result.Overall });
        }

        [Fact]
        public void EachAreaIsScoredFromItsCountersAndOverallIsTheWorst()
        {
            string connectionString = Database.ConnectionString("MaintDiagBusy");
            using (SqlUtil sqlUtil = new SqlUtil(connectionString))
            {
                // Signal waits 30% of all waits, the two longest waits IO, pages live 10 minutes, 2 ms network waits.
                sqlUtil.ExecuteNonQuery("update sys.dm_os_wait_stats set signal_wait_time_ms = wait_time_ms * 3 / 10");
                sqlUtil.ExecuteNonQuery("update sys.dm_os_wait_stats set wait_time_ms = 90000, signal_wait_time_ms = 27000 where wait_type in ('WRITELOG', 'PAGEIOLATCH_SH')");
                sqlUtil.ExecuteNonQuery("update sys.dm_os_performance_counters set cntr_value = 600 where counter_name = 'Page life expectancy'");
                sqlUtil.ExecuteNonQuery("update sys.dm_os_performance_counters set cntr_value = 2 where counter_name = 'Network IO waits'");
            }

            // Expected: CPU, memory and network Yellow and IO Red, so Overall takes the worst,
            // Red.
            DbDiag.Result result = new DbDiag(connectionString).Diag();

            Assert.Equal(new[] { DbDiag.Score.Yellow, DbDiag.Score.Yellow, DbDiag.Score.Red, DbDiag.Score.Yellow, DbDiag.Score.Red },
                         new[] { result.Cpu, result.Memory, result.Io, result.Network, result.Overall });
        }
    }
}
