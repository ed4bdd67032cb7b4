/*
 * Live status of one stored report. It is saved in the status collection with the report path as
 * its id, and also serves as the lock object for runs of that report.
 */
using MongoDB.Bson.Serialization.Attributes;
using System.Threading;
using Rallevex.Utils;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.ReportServices
{
    public sealed class RuntimeInfo : BaseRuntimeInfo
    {
        public const string RUN_TYPE_REGEN = "重新生成";
        public const string RUN_TYPE_INC = "增量";
        public const string FAILED = "失败";
        public const string RUN_TYPE_CLEAN = "清除";
        /// <summary>
        /// Each failed type is a run type followed by FAILED, the same way doAction builds it by
        /// appending.
        /// </summary>
        public const string RUN_TYPE_INC_FAILED = RUN_TYPE_INC + FAILED;
        public const string RUN_TYPE_REGEN_FAILED = RUN_TYPE_REGEN + FAILED;

        //bson _id的别名.
        /// <summary>
        /// ert '/' separated path
        /// </summary>
        [BsonId]
        public string Report;

        public RuntimeInfo(string reportName)
        {
            Report = reportName;
        }

        [BsonIgnore]
        public bool Busy
        {
            get
            {
                // TryEnter succeeds only when no other thread holds the monitor, and the monitor
                // is released at once so the probe keeps no lock. Since monitors are reentrant, a
                // thread already inside Run sees false here.
                if (Monitor.TryEnter(this))
                {
                    Monitor.Exit(this);
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public override object ToPPrintable()
        {
            var o = (Dictionary<string, object>)base.ToPPrintable();
            // Add throws if the base dictionary already has a "Report" key.
            o.Add("Report", this.Report);
            return o;
        }
    }
}
