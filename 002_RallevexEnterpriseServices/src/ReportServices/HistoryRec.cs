/*
 * One stored history entry per report run, adding the report path to the shared run fields.
 */
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;

namespace Rallevex.EnterpriseServices.ReportServices
{
    /// <summary>
    /// Document fields with no matching member are ignored on read instead of causing a failure.
    /// </summary>
    [BsonIgnoreExtraElements]
    public sealed class HistoryRec:BaseRuntimeInfo
    {
        /// <summary>
        /// ert '/' separated path
        /// </summary>
        public string Report;

        public override object ToPPrintable()
        {
            var o = (Dictionary<string, object>)base.ToPPrintable();
            // The indexer sets the key even if it is already present.
            o["Report"] = Report;
            return o;
        }
    }
}
