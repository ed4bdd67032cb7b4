// Stand-in for SQL Server: a TDS server over SQLite (see Program.cs).
using System.Collections.Generic;

namespace SqlServerStandIn
{
    /// <summary>
    /// The target of an INSERT BULK statement, filled by the following bulk-load message.
    /// </summary>
    internal sealed class BulkInsert
    {
        public string Table;
        public List<string> Columns = new List<string>();
    }
}
