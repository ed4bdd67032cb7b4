using System.Collections.Generic;

namespace Rallevex.Utils.Data
{
    /// <summary>
    /// The SQL run on one thread while SqlUtilTracer.EnablePerfLog is on.
    /// </summary>
    public sealed class SqlUtilPerfRec
    {
        private readonly List<SqlUtilTraceRec> mRecords = new List<SqlUtilTraceRec>();

        public IList<SqlUtilTraceRec> Records
        {
            get { return mRecords; }
        }
    }
}
