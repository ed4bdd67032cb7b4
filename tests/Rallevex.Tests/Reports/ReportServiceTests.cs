/*
 * Tests ReportService's direct calls against the CountingReport subclasses. A Run after Clean
 * regenerates rows 1 to 3, and each later Run appends the next n. Clean drops the collections
 * prefixed with the report's name and records RUN_TYPE_CLEAN. Go runs the registered reports, and
 * StartRun and StartClean do their work in the background, so those tests poll the stored status.
 * The Reports collection keeps these tests from running in parallel with the other report tests
 * that share the database.
 */
using System;
using MongoDB.Driver;
using Rallevex.EnterpriseServices.ReportServices;
using Xunit;

namespace Rallevex.Tests.Reports
{
    [Collection("Reports")]
    public class ReportServiceTests
    {
        [Fact]
        public void RunRegeneratesAReportThenUpdatesItIncrementally()
        {
            string path = StoredReports.Path("RunReport");
            // info is the report object's runtime info, read again after each Run, so it reflects
            // the latest run type.
            RuntimeInfo info = StoredReports.Get("RunReport").RuntimeInfo;
            ReportService.Clean(path);

            // After Clean the run regenerates: rows 1, 2 and 3 exist and row 4 does not.
            ReportService.Run(path);
            Assert.Equal(RuntimeInfo.RUN_TYPE_REGEN, info.RunType);
            Assert.True(StoredReports.HasRow("RunReport", 3));
            Assert.False(StoredReports.HasRow("RunReport", 4));

            // The second run is incremental: it reads last n = 3 from the state collection and
            // adds row 4.
            ReportService.Run(path);
            Assert.Equal(RuntimeInfo.RUN_TYPE_INC, info.RunType);
            Assert.True(StoredReports.HasRow("RunReport", 4));
        }

        [Fact]
        public void CleanDropsOnlyTheReportsOwnCollections()
        {
            string path = StoredReports.Path("CleanReport");
            ReportService.Run(path);
            Assert.Contains("CleanReport.rows", StoredReports.Db.GetCollectionNames());

            ReportService.Clean(path);
            // An ordinal prefix match, so every collection named CleanReport.* must be gone while
            // the shared ReportStatus collection survives.
            Assert.DoesNotContain(StoredReports.Db.GetCollectionNames(), x => x.StartsWith("CleanReport.", StringComparison.Ordinal));
            Assert.Contains("ReportStatus", StoredReports.Db.GetCollectionNames());
            Assert.Equal(RuntimeInfo.RUN_TYPE_CLEAN, StoredReports.Get("CleanReport").RuntimeInfo.RunType);
        }

        [Fact]
        public void GoRunsEveryRegisteredReport()
        {
            // Both reports are cleaned so that Go has to regenerate them, which gives the rows and
            // the RUN_TYPE_REGEN checked below.
            ReportService.Clean(StoredReports.Path("RunReport"));
            ReportService.Clean(StoredReports.Path("HistoryReport"));

            // The assertions follow without polling, so they rely on Go having finished these runs
            // when it returns.
            ReportService.Go();
            Assert.True(StoredReports.HasRow("RunReport", 3));
            Assert.True(StoredReports.HasRow("HistoryReport", 3));
            Assert.Equal(RuntimeInfo.RUN_TYPE_REGEN, StoredReports.Get("HistoryReport").RuntimeInfo.RunType);
        }

        [Fact]
        public void StartRunRegeneratesInTheBackground()
        {
            string path = StoredReports.Path("StartReport");
            ReportService.Clean(path);

            // StartRun returns before the run finishes, so the test polls the stored status
            // instead of reading it once.
            ReportService.StartRun(path);
            StoredReports.WaitUntil(() => StoredReports.StoredStatus("StartReport").RunType == RuntimeInfo.RUN_TYPE_REGEN);
            Assert.True(StoredReports.HasRow("StartReport", 3));
        }

        [Fact]
        public void StartCleanDropsTheCollectionsInTheBackground()
        {
            string path = StoredReports.Path("StartReport");
            // A synchronous run first, so there are rows for the background clean to drop.
            ReportService.Run(path);

            ReportService.StartClean(path);
            StoredReports.WaitUntil(() => StoredReports.StoredStatus("StartReport").RunType == RuntimeInfo.RUN_TYPE_CLEAN);
            Assert.False(StoredReports.HasRow("StartReport", 1));
        }

        [Fact]
        public void EachRunIsRecordedInTheHistoryAndItsStatusIsStored()
        {
            string path = StoredReports.Path("HistoryReport");
            ReportService.Clean(path);
            ReportService.Run(path);

            // The Clean before Run leaves a history record of type RUN_TYPE_CLEAN for this path,
            // with begin no later than end and no error.
            HistoryRec clean = ReportService.HistoryColl.FindOne(
                new QueryDocument("Report", path) { { "RunType", RuntimeInfo.RUN_TYPE_CLEAN } });
            Assert.True(clean.BeginTime <= clean.EndTime);
            Assert.Null(clean.ErrorMessage);

            RuntimeInfo status = StoredReports.StoredStatus("HistoryReport");
            RuntimeInfo info = StoredReports.Get("HistoryReport").RuntimeInfo;
            Assert.Equal(path, status.Report);
            Assert.Equal(RuntimeInfo.RUN_TYPE_REGEN, status.RunType);
            // BSON dates keep only milliseconds, so the stored EndTime can differ slightly from
            // the in-memory one; a gap under one millisecond counts as equal.
            Assert.True(Math.Abs((status.EndTime - info.EndTime).TotalMilliseconds) < 1);
        }
    }
}
