/*
 * Holds the fields common to a report run record, which both the live status record and each
 * history entry use. It also offers a dictionary view of these fields for pretty-printing.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.ReportServices
{
    public abstract class BaseRuntimeInfo: IPPrintable
    {
        /// <summary>
        /// 用来排序
        /// </summary>
        [BsonDateTimeOptions(Kind = DateTimeKind.Local)]
        public DateTime BeginTime;

        [BsonDateTimeOptions(Kind = DateTimeKind.Local)]
        public DateTime EndTime;

        public string RunType;
        public string ErrorMessage;
        public string DetailMessage;

        public virtual object ToPPrintable()
        {
            // Keys match the field names; subclasses cast this dictionary and add their own
            // entries.
            return new Dictionary<string, object>()
            {
                { "BeginTime", BeginTime },
                { "EndTime", EndTime },
                { "RunType", RunType },
                { "ErrorMessage", ErrorMessage },
                { "DetailMessage", DetailMessage },
            };
        }
    }
}
