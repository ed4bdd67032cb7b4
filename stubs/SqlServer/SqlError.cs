// Stand-in for SQL Server: a TDS server over SQLite (see Program.cs).
using System;

namespace SqlServerStandIn
{
    /// <summary>
    /// An error sent to the client as an ERROR token with a SQL Server error number.
    /// </summary>
    internal sealed class SqlError : Exception
    {
        public readonly int Number;

        public SqlError(int number, string message)
            : base(message)
        {
            Number = number;
        }

        /// <summary>Maps a SQLite error message to the SQL Server error the project's code looks for.</summary>
        public static SqlError FromSqlite(Exception e)
        {
            string msg = e.Message.Replace("\r", " ").Replace("\n", " ");
            string lower = msg.ToLowerInvariant();
            if (lower.Contains("unique constraint failed") || lower.Contains("is not unique") || lower.Contains("primary key must be unique"))
                return new SqlError(2627, "Violation of UNIQUE KEY constraint. Cannot insert duplicate key. (" + msg + ")");
            if (lower.Contains("foreign key constraint failed"))
                return new SqlError(547, "The statement conflicted with a FOREIGN KEY constraint. (" + msg + ")");
            if (lower.Contains("not null constraint failed"))
                return new SqlError(515, "Cannot insert the value NULL into a column that does not allow nulls. (" + msg + ")");
            int at = lower.IndexOf("no such table: ", StringComparison.Ordinal);
            if (at >= 0)
                return new SqlError(208, "Invalid object name '" + msg.Substring(at + 15).Trim().Replace("main.", string.Empty) + "'.");
            at = lower.IndexOf("no such column: ", StringComparison.Ordinal);
            if (at >= 0)
                return new SqlError(207, "Invalid column name '" + msg.Substring(at + 16).Trim() + "'.");
            if (lower.Contains("already exists"))
                return new SqlError(2714, "There is already an object with that name in the database. (" + msg + ")");
            if (lower.Contains("syntax error"))
                return new SqlError(102, "Incorrect syntax. (" + msg + ")");
            return new SqlError(50000, msg);
        }
    }
}
