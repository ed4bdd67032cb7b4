using System;
using System.Diagnostics;
using System.IO;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.Utils.Data;
using Xunit;

namespace Rallevex.Tests
{
    /// <summary>
    /// The SQL Server stand-in (stubs/SqlServer) on a free loopback port, started once for the test run, and the
    /// default Dmo database on it. It stops when the test process ends (its stdin closes).
    /// </summary>
    public static class Database
    {
        private static readonly Lazy<int> mPort = new Lazy<int>(Start);
        // Held so that its stdin pipe is not finalized (closed) by a GC, which would stop the stand-in.
        private static Process mProcess;
        private static readonly Lazy<int> mDmo = new Lazy<int>(() =>
            Dmo.Init(DbFactory.GetDmoSettings(DmoSettingsType.Direct, ConnectionString("Tests"), DbProviderType.SqlClient)));

        public static string ConnectionString(string db)
        {
            return "Data Source=127.0.0.1," + mPort.Value + ";Initial Catalog=" + db + ";User ID=sa;Password=x";
        }

        /// <summary>Dmo.Init on the database "Tests", once; returns its index (Dmo.DefaultDB).</summary>
        public static int InitDmo()
        {
            return mDmo.Value;
        }

        private static int Start()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServerStandIn.exe");
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" --port 0")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            mProcess = Process.Start(info);
            string line = mProcess.StandardOutput.ReadLine();
            return int.Parse(line.Substring(line.LastIndexOf(':') + 1));
        }
    }

    /// <summary>Tests that use the database run one at a time: Dmo's state is process-wide.</summary>
    [CollectionDefinition("Database")]
    public sealed class DatabaseCollection
    {
    }
}
