using MongoDB.Driver;
using System;
using Rallevex.Utils;
using System.Threading;

namespace Rallevex.EnterpriseServices.ReportServices
{
    /// <summary>
    /// Base for a report whose data lives in MongoDB collections named after it. Subclasses supply
    /// a full regeneration and an incremental update. The scanner sets ErtPath; RuntimeInfo is then
    /// loaded lazily from the status collection or created fresh.
    /// </summary>
    public abstract class StoredReport
    {
        RuntimeInfo mRuntimeInfo;

        public abstract string LogicName {get;}

        internal string ErtPath;

        public abstract void ReGenerate(ReportContext context);

        public abstract void IncUpdate(ReportContext context);

        public virtual string Name
        {
            get { return this.GetType().Name; }
        }

        /// <summary>
        /// Example: middle "sales", Name "Daily" and name "items" give "sales.Daily.items"; an
        /// empty middle gives "Daily.items".
        /// </summary>
        public string GetCollectionFullName(string name)
        {
            string middle = ReportService.GetMiddleName(this.GetType());
            if (middle.Length!=0)
            {
                return middle + "." + this.Name + "." + name;
            }
            else
            {
                return this.Name + "." + name;
            }
        }

        internal bool BelongsToMe(string collectionName)
        {
            // With an empty name this is the prefix ending in a dot, such as "sales.Daily.", so
            // "sales.DailyX.items" does not match.
            string mine = GetCollectionFullName(string.Empty);
            // ssss.index 也算belong to me.
            return collectionName.StartsWith(mine, StringComparison.Ordinal);
        }

        public RuntimeInfo RuntimeInfo
        {
            get
            {
                // Fails unless the scanner has set ErtPath, since that path is the id of the
                // status document.
                PCheck.IsNotNull(ErtPath, "StoredReport should registered into ERT");
		        return LazyInitializer.EnsureInitialized(ref mRuntimeInfo, RestoreRuntimeInfo);
            }
        }

        RuntimeInfo RestoreRuntimeInfo()
        {
            var q = new QueryDocument("_id", this.ErtPath);
            // A report with no saved status starts with a new RuntimeInfo whose RunType is null,
            // so its first Run regenerates.
            return ReportService.StatusColl.FindOne(q) ?? new RuntimeInfo(ErtPath);
        }

        internal void ResetRuntimeInfo()
        {
            // The next RuntimeInfo access reloads from MongoDB and returns a new object, so later
            // locks use a different monitor.
            mRuntimeInfo = null;
        }
    }
}
