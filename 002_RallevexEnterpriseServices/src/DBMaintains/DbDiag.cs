/*
 * Rates four SQL Server resources (CPU, memory, IO and network) as Green, Yellow or Red. Each
 * rating comes from one query against the server's dynamic management views. Diag opens one
 * SqlUtil connection, runs the four checks in turn on it, and disposes it afterwards. The overall
 * score is the worst of the four.
 */
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DBMaintains {
    public sealed class DbDiag {
        public enum Score {
            Green,
            Yellow,
            Red
        }

        public sealed class Result {
            public readonly Score Cpu;
            public readonly Score Memory;
            public readonly Score Io;
            public readonly Score Network;
            public readonly Score Overall;
            public Result(Score cpu, Score memory, Score io, Score network) {
                Cpu = cpu;
                Memory = memory;
                Io = io;
                Network = network;
                // Takes the worst score because the enum values rise from Green through Yellow to
                // Red. For example, Green, Yellow, Green and Red give Red. Reordering the enum
                // would break this.
                Overall = (Score)System.Math.Max((int)cpu, System.Math.Max((int)memory, System.Math.Max((int)io, (int)network)));
            }
        }

        private readonly string mConnectionString;

        public DbDiag(string connectionString) {
            mConnectionString = connectionString;
        }

        private Score DiagCpu(SqlUtil sqlUtil) {
            // Signal wait time as a percentage of all wait time. Below 25 is Green, 25 up to below
            // 40 is Yellow, and 40 or more is Red; for example, 30 gives Yellow.
            const string SQL = @"select CAST(SUM(signal_wait_time_ms) * 100 AS float) / SUM(wait_time_ms) from sys.dm_os_wait_stats";
            double totalSignalWaitTimePercent = (double)sqlUtil.ExecuteScalar(SQL);
            if (totalSignalWaitTimePercent < 25)
                return Score.Green;
            if (totalSignalWaitTimePercent < 40)
                return Score.Yellow;
            return Score.Red;
        }

        private Score DiagMemory(SqlUtil sqlUtil) {
            // http://msdn.microsoft.com/en-US/library/ms189628.aspx
            const string SQL = @"select cntr_value from sys.dm_os_performance_counters where object_name like '%:Buffer Manager%' and counter_name = 'Page life expectancy'";
            // Below 300 is Red, 300 to 3599 is Yellow, and 3600 or more is Green, so a higher page
            // life expectancy is better.
            var lifeExpectancy = (long)sqlUtil.ExecuteScalar(SQL);
            if (lifeExpectancy < 300)
                return Score.Red;
            if (lifeExpectancy < 3600)
                return Score.Yellow;
            return Score.Green;
        }

        private Score DiagIo(SqlUtil sqlUtil) {
            var ioRelated = new System.Collections.Generic.HashSet<string> {
                "ASYNCH_IO_COMPLETION",
                "IO_COMPLETION",
                "LOGMGR",
                "WRITELOG",
                "PAGEIOLATCH_SH",
                "PAGEIOLATCH_EX",
                "PAGEIOLATCH_UP",
                "PAGEIOLATCH_NL",
                "PAGEIOLATCH_KP",
                "PAGEIOLATCH_DT"
            };
            // stat keeps the two wait types with the highest wait time; stat2 keeps all five
            // returned.
            var stat = new System.Collections.Generic.HashSet<string>();
            var stat2 = new System.Collections.Generic.HashSet<string>();

            const string SQL = @"select top 5 wait_type from sys.dm_os_wait_stats order by wait_time_ms desc";
            using (var reader = sqlUtil.ExecuteReader(SQL)) {
                while (reader.Read()) {
                    stat2.Add((string)reader[0]);
                    if (stat.Count < 2)
                        stat.Add((string)reader[0]);
                }
            }
            // Red only when both of the top two wait types are IO-related. Otherwise Yellow needs
            // at least three IO types in the top five. For example, with PAGEIOLATCH_SH, CXPACKET,
            // WRITELOG, IO_COMPLETION and LCK_M_X, the top two hold one IO type, but the top five
            // hold three, so the result is Yellow.
            stat.IntersectWith(ioRelated);
            if (stat.Count == 2)
                return Score.Red;
            stat2.IntersectWith(ioRelated);
            return stat2.Count >= 3 ? Score.Yellow : Score.Green;
        }

        private Score DiagNetwork(SqlUtil sqlUtil) {
            //http://technet.microsoft.com/en-us/library/ms189096.aspx
            const string SQL = @"select SUM(cntr_value) from sys.dm_os_performance_counters where counter_name = 'Network IO waits' and instance_name like '%(ms)%'";
            // A total of 0 is Green, 1 or 2 is Yellow, and 3 or more is Red.
            var networdIoWaitms = (long)sqlUtil.ExecuteScalar(SQL);
            if (networdIoWaitms == 0)
                return Score.Green;
            if (networdIoWaitms < 3)
                return Score.Yellow;
            return Score.Red;
        }

        public Result Diag() {
            using (var sqlUtil = new SqlUtil(mConnectionString)) { 
                var cpu = DiagCpu(sqlUtil);
                var memory = DiagMemory(sqlUtil);
                var io = DiagIo(sqlUtil);
                var network = DiagNetwork(sqlUtil);
                return new Result(cpu, memory, io, network);
            }
        }
    }
}
