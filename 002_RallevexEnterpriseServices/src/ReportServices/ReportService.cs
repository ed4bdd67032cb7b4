/*
 * Runs and cleans stored reports and records each run in MongoDB. Init must come first to set the
 * connection string, the database name and the middle-name resolver; the server, the database and
 * the status and history collections are then created lazily on first use. Run and Clean lock the
 * report's RuntimeInfo, pick a run type and go through doAction. doAction updates that
 * RuntimeInfo, runs the report work, then writes a history record and saves the status. The rpc
 * entry points queue this work on the thread pool, while Go runs every registered report
 * synchronously.
 */
using System.Threading;
using System.Linq;
using Rallevex.EnterpriseServices.Ert;
using MongoDB.Driver;
using Rallevex.Utils;
using System;

namespace Rallevex.EnterpriseServices.ReportServices
{
    public static class ReportService
    {
        static readonly Logger mLog = new Logger("ReportService");

        static string mDbName;
        static string mConString;
        static MongoServer mReportServer;
        static MongoDatabase mReportDb;
        static MongoCollection<RuntimeInfo> mStatusColl;
        static MongoCollection<HistoryRec> mHistoryColl;
        static Func<Type, string> mMiddleNameResolver;

        public static void Go()
        {
            // Reports live under "/StoredReport" in the ERT tree, where the scanner registers
            // them.
            var entry = Ert.Entry.CurrentRoot.GetPath("/" + "StoredReport");
            GoForErtFolder(entry);
        }

        static void GoForErtFolder(Entry folderEntry)
        {
            // Recurses into subfolders so reports nested under a middle-name folder are found too;
            // only entries of type "storedreport" are run.
            foreach (var child in folderEntry)
            {
                if (child.IsFolder)
                {
                    GoForErtFolder(child);
                }
                else
                {
                    if (child.Type == "storedreport")
                    {
                        var report = (StoredReport)child.Data;
                        Run(report);
                    }
                }
            }
        }

        //LAW: from rpc
        public static void Run(string reportPath)
        {
            mLog.Info("Run " + reportPath);
            var report = GetReportFromErt(reportPath);
            Run(report);
        }

        //Law: from rpc
        public static void StartRun(string reportPath)
        {
            // Returns at once; the run happens on a pool thread.
            SafeQueueUserWorkItem(Run, reportPath);
        }

        //LAW: form rpc
        public static void StartClean(string reportPath)
        {
            SafeQueueUserWorkItem(Clean, reportPath);
        }

        /// <summary>
        /// Wraps the callback so that an exception is logged together with the state value instead
        /// of escaping on the pool thread.
        /// </summary>
        static void SafeQueueUserWorkItem<T>(Action<T> callback, T state)
        {
            ThreadPool.QueueUserWorkItem(x =>
            {
                try
                {
                    callback((T)x);
                }
                catch (Exception e)
                {
                    mLog.Error(x + " " + e.ToString());
                }
            }
            , state);
        }

        //LAW: from rpc
        public static void Clean(string reportPath)
        {
            mLog.Info("Clean " + reportPath);
            var report = GetReportFromErt(reportPath);
            Clean(report);
        }

        internal static void Run(StoredReport report)
        {
            // Holding the RuntimeInfo's monitor marks the report busy for Rpcs.Status and keeps a
            // Run and a Clean of the same report from overlapping. The nested Clean below
            // re-enters the same monitor on this thread.
            lock (report.RuntimeInfo)
            {
                var runtimeInfo = report.RuntimeInfo;
                string runType;
                // After a successful regenerate or incremental run, the next run is incremental.
                // Any other non-null type, such as a failed run or a clean, cleans first and then
                // regenerates. Null, meaning a report never run, regenerates directly. Example:
                // RUN_TYPE_INC_FAILED matches neither value, so Clean runs and then a full
                // regenerate.
                if (runtimeInfo.RunType == RuntimeInfo.RUN_TYPE_REGEN
                    || runtimeInfo.RunType == RuntimeInfo.RUN_TYPE_INC)
                {
                    runType = RuntimeInfo.RUN_TYPE_INC;
                }
                else
                {
                    if (runtimeInfo.RunType != null)
                    {
                        //from failed state, clean first
                        Clean(report);
                    }
                    runType = RuntimeInfo.RUN_TYPE_REGEN;
                }

                // The lambda tests the captured runType to choose between ReGenerate and
                // IncUpdate.
                doAction(runType,
                    (c,r)=>{ if (runType==RuntimeInfo.RUN_TYPE_REGEN){ r.ReGenerate(c);} else {r.IncUpdate(c);} },
                    report, true);
            }
        }

        static ReportContext CreateContext(StoredReport report)
        {
            return new ReportContext(ReportService.ReportDb, report);
        }

        static StoredReport GetReportFromErt(string reportPath)
        {
            var entry = Entry.CurrentRoot.GetPath(reportPath);
            // Asserts that the path names a storedreport entry holding a StoredReport before the
            // cast.
            RCheck.Assert(entry.Type == "storedreport");
            RCheck.Assert(entry.Data is StoredReport);
            var report = (StoredReport)entry.Data;
            return report;
        }

        static void Clean(StoredReport report)
        {
            lock (report.RuntimeInfo)
            {
                Action<ReportContext, StoredReport> cleanAction = (x, r) =>
                {
                    // Drops every collection whose name starts with this report's prefix,
                    // including index collections; ToArray takes the full name list before any
                    // drop.
                    var collectionNames = ReportDb.GetCollectionNames().Where(r.BelongsToMe).ToArray();
                    foreach (var item in collectionNames)
                    {
                        ReportDb.GetCollection(item).Drop();
                    }
                };
                doAction(RuntimeInfo.RUN_TYPE_CLEAN, cleanAction, report, false);
            }
        }

        static void doAction(string runType, Action<ReportContext, StoredReport> action, StoredReport report, bool mergeAllCollections)
        {
            var runtimeInfo = report.RuntimeInfo;
            // Set before the action runs, so that a failure can append FAILED to the current type.
            runtimeInfo.RunType = runType;
            //显示用
            runtimeInfo.EndTime = runtimeInfo.BeginTime = DateTimeService.Now;
            // Clears the messages of the previous run so that a success leaves none behind.
            runtimeInfo.ErrorMessage = runtimeInfo.DetailMessage = null;

            //准备上下文
            ReportContext context = CreateContext(report);
            try
            {
                action(context, report);
            }
            catch (Exception e)
            {
                // A failure is recorded, not rethrown. For example, RUN_TYPE_REGEN becomes
                // RUN_TYPE_REGEN_FAILED, which makes the next Run clean and regenerate.
                runtimeInfo.RunType += RuntimeInfo.FAILED;
                runtimeInfo.ErrorMessage = e.Message;
                runtimeInfo.DetailMessage = e.StackTrace;
            }
            // After the end time is set, a history entry copies the run fields and the status
            // document, keyed by Report, is saved; both writes happen even when the action failed.
            runtimeInfo.EndTime = DateTimeService.Now;

            //先留history记录
            HistoryColl.Insert(new HistoryRec()
            {
                BeginTime = runtimeInfo.BeginTime,
                EndTime = runtimeInfo.EndTime,
                RunType = runtimeInfo.RunType,
                ErrorMessage = runtimeInfo.ErrorMessage,
                DetailMessage = runtimeInfo.DetailMessage,
                Report = runtimeInfo.Report,
            });
            //执行完毕, 写入MongoDb.
            StatusColl.Save(runtimeInfo);
        }


        public static void Init(string conString, string dbName, Func<Type, string> middleNameResover = null)
        {
            PCheck.Assert(!string.IsNullOrWhiteSpace(conString), "ReportService: ConString should not be empty");
            PCheck.Assert(!string.IsNullOrWhiteSpace(dbName));

            // Without a resolver every middle name is empty, so collection names have no middle
            // segment.
            mMiddleNameResolver = middleNameResover ?? ((x) => string.Empty);
            mConString = conString;
            mDbName = dbName;

            // Registers a reset that clears these three settings; after it runs, GetMiddleName,
            // ConString and DbName fail their checks until Init is called again.
            ResetUtil.Add(() =>
            {
                mMiddleNameResolver = null;
                mConString = null;
                mDbName = null;
            });
        }


        static MongoServer ReportServer
        {
            get
            {
                // EnsureInitialized creates the value on first access; later calls reuse the
                // stored instance.
                return LazyInitializer.EnsureInitialized(ref mReportServer, () => MongoServer.Create(ConString));
            }
        }

        internal static MongoDatabase ReportDb
        {
            get
            {
                return LazyInitializer.EnsureInitialized(ref mReportDb, () => ReportServer.GetDatabase(DbName));
            }
        }

        internal static string GetMiddleName(Type reportType)
        {
            PCheck.IsNotNull(mMiddleNameResolver, "Plz init ReportService");
            return mMiddleNameResolver(reportType);
        }

        internal static MongoCollection<RuntimeInfo> StatusColl
        {
            get
            {
                // Holds one status document per report, keyed by the report path.
                return LazyInitializer.EnsureInitialized(ref mStatusColl, () => ReportDb.GetCollection<RuntimeInfo>("ReportStatus"));
            }
        }

        public static MongoCollection<HistoryRec> HistoryColl
        {
            get
            {
                return LazyInitializer.EnsureInitialized(ref mHistoryColl, () =>
                {
                    var histColl = ReportDb.GetCollection<HistoryRec>("ReportHistory");
                    // The index on Report then BeginTime is ensured when the collection is first
                    // opened.
                    histColl.EnsureIndex("Report", "BeginTime");
                    return histColl;
                });
            }
        }

        private static string ConString
        {
            get
            {
                // Throws through PCheck when Init has not run or after a reset.
                PCheck.IsNotNull(mConString, "ReportService not inited");
                return mConString;
            }
        }

        private static string DbName
        {
            get
            {
                PCheck.IsNotNull(mDbName, "ReportService not inited");
                return mDbName;
            }
        }
    }


}
