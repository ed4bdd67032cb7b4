using System;
using System.Threading;
using MongoDB.Bson;
using MongoDB.Driver;
using Rallevex.EnterpriseServices.Ert;
using Rallevex.EnterpriseServices.ReportServices;

namespace Rallevex.Tests.Reports
{
    /// <summary>
    /// The stored reports of this assembly, registered by the server's start (TestServer) at
    /// /StoredReport/Name, with their collections in the in-memory MongoDB stand-in.
    /// </summary>
    internal static class StoredReports
    {
        internal const string ConString = "mongodb://127.0.0.1/";
        internal const string DbName = "ReportTests";

        internal static string Path(string name)
        {
            string url = TestServer.Url;
            return "/StoredReport/" + name;
        }

        internal static StoredReport Get(string name)
        {
            return (StoredReport)Entry.CurrentRoot.GetPath(Path(name)).Data;
        }

        internal static MongoDatabase Db
        {
            get { return MongoServer.Create(ConString).GetDatabase(DbName); }
        }

        internal static bool HasRow(string name, int n)
        {
            return Db.GetCollection(name + ".rows").FindOne(new QueryDocument("n", n)) != null;
        }

        /// <summary>
        /// The status the service last saved to the database.
        /// </summary>
        internal static RuntimeInfo StoredStatus(string name)
        {
            return Db.GetCollection<RuntimeInfo>("ReportStatus").FindOne(new QueryDocument("_id", Path(name)));
        }

        internal static void WaitUntil(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException();
                }
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>
    /// Writes rows n = 1..3 on ReGenerate and the next n on each IncUpdate, keeping the last n in its
    /// "state" collection.
    /// </summary>
    public abstract class CountingReport : StoredReport
    {
        public override string LogicName
        {
            get { return Name; }
        }

        public override void ReGenerate(ReportContext context)
        {
            for (int n = 1; n <= 3; n++)
            {
                Add(context, n);
            }
        }

        public override void IncUpdate(ReportContext context)
        {
            BsonDocument last = context.OpenCollection("state").FindOne(new QueryDocument("_id", "last"));
            Add(context, last["n"].AsInt32 + 1);
        }

        static void Add(ReportContext context, int n)
        {
            context.OpenCollection("rows").Insert(new BsonDocument("n", n));
            context.OpenCollection("state").Save(new BsonDocument { { "_id", "last" }, { "n", n } });
        }
    }

    public sealed class RunReport : CountingReport
    {
    }

    public sealed class CleanReport : CountingReport
    {
    }

    public sealed class StartReport : CountingReport
    {
    }

    public sealed class HistoryReport : CountingReport
    {
    }

    public sealed class RpcReport : CountingReport
    {
    }

    /// <summary>
    /// ReGenerate waits at the gate while a test holds it shut.
    /// </summary>
    public sealed class GatedReport : CountingReport
    {
        internal static readonly ManualResetEvent Started = new ManualResetEvent(false);
        internal static readonly ManualResetEvent Gate = new ManualResetEvent(true);

        public override void ReGenerate(ReportContext context)
        {
            Started.Set();
            Gate.WaitOne();
            base.ReGenerate(context);
        }
    }

    /// <summary>
    /// Fails after writing its rows while Fail is set.
    /// </summary>
    public sealed class FailingReport : CountingReport
    {
        internal static volatile bool Fail;

        public override void ReGenerate(ReportContext context)
        {
            base.ReGenerate(context);
            if (Fail)
            {
                throw new InvalidOperationException("source missing");
            }
        }

        public override void IncUpdate(ReportContext context)
        {
            base.IncUpdate(context);
            if (Fail)
            {
                throw new InvalidOperationException("source missing");
            }
        }
    }
}
