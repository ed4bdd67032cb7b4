/*
 * Checks how the report service handles a report whose generation throws, using FailingReport's
 * static Fail switch. Each test sets the switch before a run and clears it in a finally, so later
 * tests in the Reports collection see a working report. One test checks that a failed full
 * regeneration leaves its error in the report's runtime info and in a history record. Another
 * checks that a failed incremental update leaves its rows behind, and that the next run cleans and
 * regenerates. A third checks that running a folder path is rejected.
 */
using System;
using MongoDB.Bson;
using MongoDB.Driver;
using Rallevex.EnterpriseServices.ReportServices;
using Rallevex.Utils;
using Xunit;

namespace Rallevex.Tests.Reports
{
    /// <summary>
    /// A failing report: the failure is recorded, and the next run starts over from a clean state.
    /// </summary>
    [Collection("Reports")]
    public class ReportErrorTests
    {
        [Fact]
        public void AFailedRegenerateIsRecordedWithItsError()
        {
            string path = StoredReports.Path("FailingReport");
            FailingReport.Fail = true;
            // The finally clears the static flag whether or not Run throws, so this test cannot
            // leave FailingReport failing for other tests.
            try
            {
                // Clean comes first so that Run takes the regeneration path, whose failure is
                // recorded as RUN_TYPE_REGEN_FAILED.
                ReportService.Clean(path);
                ReportService.Run(path);
            }
            finally
            {
                FailingReport.Fail = false;
            }

            RuntimeInfo info = StoredReports.Get("FailingReport").RuntimeInfo;
            Assert.Equal(RuntimeInfo.RUN_TYPE_REGEN_FAILED, info.RunType);
            // The message is the text of the InvalidOperationException thrown by FailingReport;
            // DetailMessage only has to be present.
            Assert.Equal("source missing", info.ErrorMessage);
            Assert.NotNull(info.DetailMessage);
            // History records are matched on report path and run type, so this finds the record of
            // the failed regeneration.
            HistoryRec rec = ReportService.HistoryColl.FindOne(
                new QueryDocument("Report", path) { { "RunType", RuntimeInfo.RUN_TYPE_REGEN_FAILED } });
            Assert.Equal("source missing", rec.ErrorMessage);
        }

        [Fact]
        public void AfterAFailedUpdateTheNextRunCleansAndRegenerates()
        {
            string path = StoredReports.Path("FailingReport");
            ReportService.Clean(path);
            // A clean regeneration first writes rows 1 to 3 and stores last n = 3, so the failing
            // run below is an incremental update.
            ReportService.Run(path);
            FailingReport.Fail = true;
            try
            {
                // IncUpdate inserts row 4 before it throws, so the failed update leaves a row
                // behind.
                ReportService.Run(path);
            }
            finally
            {
                FailingReport.Fail = false;
            }
            Assert.Equal(RuntimeInfo.RUN_TYPE_INC_FAILED, StoredReports.Get("FailingReport").RuntimeInfo.RunType);
            Assert.True(StoredReports.HasRow("FailingReport", 4));
            // An extra collection under the report's name prefix, which the next run has to drop
            // along with the rows.
            StoredReports.Db.GetCollection("FailingReport.extra").Insert(new BsonDocument("x", 1));

            // After RUN_TYPE_INC_FAILED the next Run cleans and regenerates: rows are rewritten as
            // 1 to 3, so row 4 and the extra collection are gone.
            ReportService.Run(path);
            Assert.Equal(RuntimeInfo.RUN_TYPE_REGEN, StoredReports.Get("FailingReport").RuntimeInfo.RunType);
            Assert.False(StoredReports.HasRow("FailingReport", 4));
            Assert.DoesNotContain("FailingReport.extra", StoredReports.Db.GetCollectionNames());
        }

        [Fact]
        public void RunOfAPathThatIsNoStoredReportThrows()
        {
            // Removing the report name leaves the folder "/StoredReport", which holds reports but
            // is not one itself.
            string folder = StoredReports.Path("RunReport").Replace("/RunReport", "");
            Assert.Throws<RuntimeCheckException>(() => ReportService.Run(folder));
        }
    }
}
