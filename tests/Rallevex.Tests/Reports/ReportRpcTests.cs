/*
 * Drives the report service through JSON-RPC calls to /sbin/ReportService on the in-process
 * TestServer instead of direct calls. Run and Clean over RPC answer at once with a null result, so
 * the tests poll the status saved in the ReportStatus collection until the work is done. The gated
 * test uses GatedReport's two events to hold a regeneration open, then observes Status answering
 * busy and a Clean waiting behind the run.
 */
using System;
using Rallevex.EnterpriseServices.ReportServices;
using Xunit;

namespace Rallevex.Tests.Reports
{
    /// <summary>
    /// /sbin/ReportService/{Run,Clean,Status} over HTTP on the server running in this process (TestServer).
    /// </summary>
    [Collection("Reports")]
    public class ReportRpcTests
    {
        /// <summary>
        /// Exact response bodies of the Status call, so answers are compared text for text.
        /// </summary>
        private const string True = "{\"id\":1,\"result\":true}";
        private const string False = "{\"id\":1,\"result\":false}";

        /// <summary>
        /// The request is built by concatenation, so reportPath must not contain quotes or
        /// backslashes.
        /// </summary>
        private static string Call(string method, string reportPath)
        {
            return TestServer.Post("{\"id\":1,\"method\":\"/sbin/ReportService/" + method + "\",\"params\":[\"" + reportPath + "\"]}");
        }

        [Fact]
        public void RunRegeneratesTheReport()
        {
            string path = StoredReports.Path("RpcReport");
            ReportService.Clean(path);

            // The reply arrives before the run ends; WaitUntil polls the stored status every 20 ms
            // for up to 20 seconds.
            Assert.Equal("{\"id\":1,\"result\":null}", Call("Run", path));
            StoredReports.WaitUntil(() => StoredReports.StoredStatus("RpcReport").RunType == RuntimeInfo.RUN_TYPE_REGEN);
            Assert.True(StoredReports.HasRow("RpcReport", 3));
        }

        [Fact]
        public void CleanDropsTheReportsCollections()
        {
            string path = StoredReports.Path("RpcReport");
            ReportService.Run(path);

            Call("Clean", path);
            StoredReports.WaitUntil(() => StoredReports.StoredStatus("RpcReport").RunType == RuntimeInfo.RUN_TYPE_CLEAN);
            Assert.DoesNotContain("RpcReport.rows", StoredReports.Db.GetCollectionNames());
        }

        [Fact]
        public void StatusIsBusyWhileARunHoldsTheReportAndACleanWaitsForIt()
        {
            string path = StoredReports.Path("GatedReport");
            RuntimeInfo info = StoredReports.Get("GatedReport").RuntimeInfo;
            ReportService.Clean(path);
            // Started is reset so the wait below sees this run's start; Gate is reset to shut, so
            // ReGenerate blocks after signalling Started.
            GatedReport.Started.Reset();
            GatedReport.Gate.Reset();
            DateTime opened;
            try
            {
                Assert.Equal(False, Call("Status", path));
                Call("Run", path);
                // Once Started is set the run holds the report, so Status answers true and the
                // Clean call has to wait for it.
                Assert.True(GatedReport.Started.WaitOne(20000));
                Assert.Equal(True, Call("Status", path));
                Call("Clean", path);
            }
            finally
            {
                // Taken before the gate opens, so only a clean that begins after the run is
                // released has a BeginTime later than this.
                opened = DateTime.Now;
                // Opening the gate in finally lets the blocked ReGenerate finish even if an
                // assertion failed, so later runs of GatedReport are not stuck.
                GatedReport.Gate.Set();
            }

            // info is the registered report's own runtime info object, so the condition sees the
            // service's updates; Status must also be back to false.
            StoredReports.WaitUntil(() => info.RunType == RuntimeInfo.RUN_TYPE_CLEAN && info.BeginTime > opened && Call("Status", path) == False);
            Assert.False(StoredReports.HasRow("GatedReport", 1));
        }

        [Fact]
        public void StatusOfAPathThatIsNoReportAnswersAnError()
        {
            // A folder path is not a report, so Status answers code 500; only the start of the
            // body is compared because the message text is not fixed here.
            Assert.StartsWith("{\"id\":1,\"result\":null,\"error\":{\"code\":500,", Call("Status", StoredReports.Path("RpcReport").Replace("/RpcReport", "")));
        }
    }
}
