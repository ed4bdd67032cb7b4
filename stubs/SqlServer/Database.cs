// Stand-in for SQL Server: a TDS server over SQLite (see Program.cs).
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// One database: a SQLite connection shared by the sessions that use it. A session holds it for the length of
    /// a request, or of its transaction, so transactions run one after another.
    /// </summary>
    internal sealed class Database
    {
        /// <summary>
        /// Runs batches from TDS sessions against one SQLite connection built from the catalog, and
        /// writes result, error and done tokens to a TdsWriter. Enter and Leave let one session own
        /// the whole database for a request or a transaction, while SQL Server locks rows and pages
        /// so that transactions can overlap. Every error is sent with severity 16, although SQL
        /// Server gives, for example, 2627 and 2601 severity 14 and 3701 severity 11.
        /// </summary>
        private const int DoneMore = 0x01;
        private const int DoneError = 0x02;
        private const int DoneCount = 0x10;
        private static readonly Regex mParam = new Regex(@"@\w+");

        private readonly Server mServer;
        private readonly SqliteConnection mConnection;
        private readonly object mLock = new object();
        private readonly List<string[]> mCatalog;
        private TdsSession mOwner;
        private int mDepth;
        private string mBatch;

        public readonly string Name;

        public Database(Server server, string name, string file)
        {
            mServer = server;
            Name = name;
            mConnection = new SqliteConnection("Data Source=" + (file ?? ":memory:"));
            mConnection.Open();
            Exec("pragma foreign_keys = on");
            mCatalog = Catalog.Tables(name);
            foreach (string[] table in mCatalog)
            {
                List<string> names = new List<string>();
                foreach (string column in Regex.Split(table[1], @",\s*(?![^()]*\))"))
                    names.Add(column.Trim().Split(' ')[0]);
                Exec("create temp view __v_" + table[0] + " (" + string.Join(", ", names) + ") as " + table[2]);
                Exec("create temp table " + table[0] + " (" + table[1] + ")");
            }
            foreach (string sql in Catalog.Fixed)
                Exec(sql);
            Exec("create temp view __db as select " + Token.Str(name).Text + " as name");
        }

        public void Close()
        {
            mConnection.Close();
        }

        private void Exec(string sql)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, mConnection))
                cmd.ExecuteNonQuery();
        }

        private void Enter(TdsSession session)
        {
            lock (mLock)
            {
                while (mOwner != null && mOwner != session)
                {
                    // A waiting session gets 1222 after 30 seconds here, while SQL Server's
                    // default LOCK_TIMEOUT of -1 waits without limit.
                    if (!Monitor.Wait(mLock, 30000))
                        throw new SqlError(1222, "Lock request time out period exceeded.");
                }
                mOwner = session;
                mDepth++;
            }
        }

        private void Leave()
        {
            lock (mLock)
            {
                if (--mDepth == 0)
                {
                    mOwner = null;
                    Monitor.PulseAll(mLock);
                }
            }
        }

        public void Begin(TdsSession session)
        {
            Enter(session);
            Exec("begin");
        }

        public void Commit(TdsSession session)
        {
            try
            {
                Exec("commit");
            }
            finally
            {
                Leave();
            }
        }

        public void Rollback(TdsSession session)
        {
            try
            {
                Exec("rollback");
            }
            catch (SqliteException)
            {
            }
            finally
            {
                Leave();
            }
        }

        public void ExecuteBatch(TdsSession session, string sql, IDictionary<string, object> parameters, TdsWriter w, bool inProc)
        {
            int doneToken = inProc ? 0xFF : 0xFD;
            bool pending = false;
            int status = 0, curCmd = 0;
            long count = 0;
            try
            {
                Enter(session);
            }
            catch (SqlError e)
            {
                w.Error(e.Number, 16, e.Message);
                w.Done(doneToken, DoneError | (inProc ? DoneMore : 0), 0, 0);
                return;
            }
            try
            {
                mBatch = sql;
                foreach (Statement st in SqlRewriter.Split(sql))
                {
                    if (pending)
                        w.Done(doneToken, status | DoneMore, curCmd, count);
                    pending = true;
                    status = curCmd = 0;
                    count = 0;
                    try
                    {
                        Run(session, st, parameters, w, ref status, ref curCmd, ref count);
                    }
                    catch (SqliteException e)
                    {
                        throw Translate(e);
                    }
                }
            }
            catch (SqlError e)
            {
                w.Error(e.Number, 16, e.Message);
                status = DoneError;
                curCmd = 0;
                count = 0;
            }
            catch (Exception e)
            {
                // Any other failure is reported as error 50000 with a prefixed text, a number SQL
                // Server uses for user-raised messages.
                w.Error(50000, 16, "SQL Server stand-in: " + e.Message);
                status = DoneError;
                curCmd = 0;
                count = 0;
            }
            finally
            {
                Leave();
            }
            w.Done(doneToken, status | (inProc ? DoneMore : 0), curCmd, count);
        }

        private void Run(TdsSession session, Statement st, IDictionary<string, object> parameters, TdsWriter w, ref int status, ref int curCmd, ref long count)
        {
            if (st.IfCondition != null)
            {
                string condition = SqlRewriter.RewriteCondition(st.IfCondition, parameters, session.TransactionId != 0, ColumnType);
                if (st.Body != null && Convert.ToInt64(Scalar(condition, parameters)) == 1)
                    Run(session, st.Body, parameters, w, ref status, ref curCmd, ref count);
                return;
            }
            List<Token> t = st.Tokens;
            string kw = st.Keyword;
            if (kw == "use")
            {
                Database db = mServer.GetDatabase(t[1].Name);
                session.Database = db;
                // After USE only the ENVCHANGE token is written, while SQL Server also sends
                // informational message 5701 about the changed database context.
                w.EnvChange(1, db.Name, Name);
                return;
            }
            if ((kw == "create" || kw == "drop" || kw == "alter") && st.Is(1, "database"))
            {
                string name = t[2].Name;
                if (kw == "create")
                {
                    if (mServer.DatabaseExists(name))
                        throw new SqlError(1801, "Database '" + name + "' already exists. Choose a different database name.");
                    mServer.GetDatabase(name);
                }
                else if (kw == "drop")
                {
                    if (!mServer.DatabaseExists(name))
                        throw new SqlError(3701, "Cannot drop the database '" + name + "', because it does not exist or you do not have permission.");
                    mServer.DropDatabase(name);
                }
                // An alter database statement reaches here too: it is accepted and has no effect,
                // unlike in SQL Server.
                return;
            }
            if (kw == "set")
            {
                // Any SET option other than FMTONLY is accepted and ignored, so SET NOCOUNT ON
                // still leaves the row count in each DONE token, where SQL Server would leave it
                // out.
                if (st.Is(1, "fmtonly"))
                    session.FmtOnly = st.Is(2, "on");
                return;
            }
            if (kw == "begin" && (st.Is(1, "tran") || st.Is(1, "transaction")))
            {
                session.BeginTransaction(w);
                return;
            }
            if (kw == "commit")
            {
                session.CommitTransaction(w);
                return;
            }
            if (kw == "rollback")
            {
                session.RollbackTransaction(w);
                return;
            }
            // PRINT and DECLARE are skipped, while SQL Server would send PRINT's text as an
            // informational message.
            if (kw == "print" || kw == "declare" || kw == "begin")
                return;
            if (kw == "exec" || kw == "execute")
            {
                int i = 1;
                while (i + 1 < t.Count && t[i + 1].Text == ".")
                {
                    i += 2;
                    while (i + 1 < t.Count && t[i].Text == ".")
                        i++;
                }
                Dictionary<string, object> args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                int n = 0;
                for (int j = i + 1; j < t.Count; j++)
                {
                    if (t[j].Text == ",")
                        continue;
                    string key = "@" + n++;
                    if (t[j].Kind == TokenKind.Param && j + 2 < t.Count && t[j + 1].Text == "=")
                    {
                        key = t[j].Text;
                        j += 2;
                    }
                    args[key] = t[j].Kind == TokenKind.String ? (object)t[j].StringValue : t[j].Text;
                }
                ExecuteProcedure(session, t[i].Name, args, w);
                return;
            }
            if (kw == "insert" && st.Is(1, "bulk"))
            {
                BulkInsert bulk = new BulkInsert();
                int i = 2;
                while (i + 1 < t.Count && t[i + 1].Text == ".")
                    i += 2;
                bulk.Table = t[i].Name;
                int close = SqlRewriter.Close(t, i + 1);
                bool expectName = true;
                int depth = 0;
                for (int j = i + 2; j < close; j++)
                {
                    if (t[j].Text == "(")
                        depth++;
                    else if (t[j].Text == ")")
                        depth--;
                    else if (depth == 0 && t[j].Text == ",")
                        expectName = true;
                    else if (expectName)
                    {
                        bulk.Columns.Add(t[j].Name);
                        expectName = false;
                    }
                }
                session.PendingBulk = bulk;
                return;
            }

            if (kw == "alter" && st.Is(1, "table") && AlterTable(t))
                return;

            bool rows = false;
            List<string> statements = SqlRewriter.Rewrite(t, parameters, session.TransactionId != 0, ColumnType);
            // sys.sql_modules gives a view's text as its batch had it (create view is a batch of its own); it is kept in a comment.
            if (kw == "create" && st.Is(1, "view"))
                statements[0] = statements[0].Insert(statements[0].IndexOf(t[2].Text, StringComparison.Ordinal) + t[2].Text.Length, " /*DEF:" + mBatch.Trim() + ":DEF*/");
            foreach (string sql in statements)
            {
                RefreshCatalog(sql);
                if (sql.StartsWith(SqlRewriter.Optional, StringComparison.Ordinal))
                {
                    try
                    {
                        RunSqlite(sql, parameters, w, session.FmtOnly, ref rows, ref count);
                    }
                    catch (SqliteException)
                    {
                    }
                }
                else if (sql.EndsWith(SqlRewriter.NotNull, StringComparison.Ordinal))
                    AddNotNullColumn(t[2].Name, sql);
                else
                {
                    try
                    {
                        RunSqlite(sql, parameters, w, session.FmtOnly, ref rows, ref count);
                    }
                    catch (SqliteException e)
                    {
                        if (kw == "drop" && e.Message.Contains("no such"))
                            throw new SqlError(3701, "Cannot drop the object '" + t[2].Name + "', because it does not exist or you do not have permission.");
                        throw;
                    }
                }
            }
            // SQL Server checks the objects a view reads when it is created (DatabaseUpdater relies on 208).
            if (kw == "create" && st.Is(1, "view"))
            {
                try
                {
                    Exec("select * from " + t[2].Text + " limit 0");
                }
                catch (SqliteException e)
                {
                    Exec("drop view " + t[2].Text);
                    throw Translate(e);
                }
            }
            if (rows)
            {
                status = DoneCount;
                curCmd = 0xC1;
            }
            else if (kw == "insert" || kw == "update" || kw == "delete" || kw == "with")
                status = DoneCount;
        }

        // SQL Server adds a NOT NULL column without default only to an empty table; SQLite only with a default,
        // so the column is added nullable and then declared not null.
        private void AddNotNullColumn(string table, string sql)
        {
            if (Convert.ToInt64(Scalar("select count(*) from [" + table + "]", null)) > 0)
                throw new SqlError(4901, "ALTER TABLE only allows columns to be added that can contain nulls, or have a DEFAULT definition specified. Table '" + table + "' is not empty.");
            Exec(sql);
            List<Token> t = Token.Parse(sql);
            int at = t.FindIndex(x => x.Is("column")) + 1;
            List<Token> def = new List<Token>();
            for (int i = at; i < t.Count && (i == at || !(t[i].Is("collate") || t[i].Is("null") || t[i].Is("constraint") || t[i].Is("default"))); i++)
                def.Add(t[i]);
            def.AddRange(Token.Parse("not null"));
            SetTableSql(table, TableEditor.AlterColumn(TableSql(table), def).Replace(" " + SqlRewriter.NotNull, string.Empty));
        }

        // alter column, add constraint ... default ... for, drop constraint (of a default) edit the stored table text.
        private bool AlterTable(List<Token> t)
        {
            if (t.Count < 6)
                return false;
            string table = t[2].Name;
            string tableSql = TableSql(table);
            if (tableSql == null)
                throw new SqlError(4902, "Cannot find the object \"" + table + "\" because it does not exist or you do not have permissions.");
            string newSql = null;
            if (t[3].Is("alter") && t[4].Is("column"))
            {
                List<Token> def = t.GetRange(5, t.Count - 5);
                def.RemoveAll(x => x.Is("collate"));
                newSql = TableEditor.AlterColumn(tableSql, def);
            }
            else if (t[3].Is("add") && t[4].Is("constraint") && t[6].Is("default"))
            {
                int forAt = t.FindLastIndex(x => x.Is("for"));
                newSql = TableEditor.AddDefault(tableSql, t[5].Name, t.GetRange(7, forAt - 7), t[forAt + 1].Name);
            }
            else if (t[3].Is("drop") && t[4].Is("constraint"))
            {
                newSql = TableEditor.DropDefault(tableSql, t[5].Name);
                if (newSql == null)
                    return false;
            }
            else
                return false;
            if (newSql != null)
                SetTableSql(table, newSql);
            return true;
        }

        private string TableSql(string table)
        {
            using (SqliteCommand cmd = new SqliteCommand("select sql from sqlite_master where type = 'table' and name = @n collate nocase", mConnection))
            {
                cmd.Parameters.Add(new SqliteParameter("@n", table));
                return cmd.ExecuteScalar() as string;
            }
        }

        // Only the declared text changes (SQLite's documented writable_schema way), the stored rows stay as they are.
        private void SetTableSql(string table, string newSql)
        {
            if (newSql == null)
                return;
            long version = Convert.ToInt64(Scalar("pragma schema_version", null));
            Exec("pragma writable_schema = on");
            using (SqliteCommand cmd = new SqliteCommand("update sqlite_master set sql = @s where type = 'table' and name = @n collate nocase", mConnection))
            {
                cmd.Parameters.Add(new SqliteParameter("@s", newSql));
                cmd.Parameters.Add(new SqliteParameter("@n", table));
                cmd.ExecuteNonQuery();
            }
            Exec("pragma schema_version = " + (version + 1));
            Exec("pragma writable_schema = off");
        }

        // A unique violation names the constraint (2627) or the unique index (2601) as SQL Server does.
        private SqlError Translate(SqliteException e)
        {
            Match m = Regex.Match(e.Message, @"UNIQUE constraint failed: ([^.\s]+)\.(\S+(, [^.\s]+\.\S+)*)");
            if (!m.Success)
                return SqlError.FromSqlite(e);
            string table = m.Groups[1].Value;
            List<string> columns = new List<string>();
            foreach (string part in m.Groups[2].Value.Split(','))
                columns.Add(part.Trim().Substring(part.Trim().IndexOf('.') + 1));
            columns.Sort(StringComparer.OrdinalIgnoreCase);
            string name = "PK_" + table;
            bool constraint = true;
            using (SqliteCommand cmd = new SqliteCommand("select x.name, x.sql, (select group_concat(name, ',') from (select name from pragma_index_info(x.name) order by name collate nocase)) " +
                "from sqlite_master x where x.type = 'index' and x.tbl_name = @t", mConnection))
            {
                cmd.Parameters.Add(new SqliteParameter("@t", table));
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        if (r.IsDBNull(2) || !string.Equals(r.GetString(2), string.Join(",", columns), StringComparison.OrdinalIgnoreCase))
                            continue;
                        name = r.GetString(0);
                        string sql = r.IsDBNull(1) ? string.Empty : r.GetString(1);
                        constraint = sql.Contains("/*PK") || sql.Contains("/*UQ");
                    }
                }
            }
            if (!constraint)
                return new SqlError(2601, "Cannot insert duplicate key row in object 'dbo." + table + "' with unique index '" + name + "'.");
            string kind = name.StartsWith("PK", StringComparison.OrdinalIgnoreCase) ? "PRIMARY KEY" : "UNIQUE KEY";
            return new SqlError(2627, "Violation of " + kind + " constraint '" + name + "'. Cannot insert duplicate key in object 'dbo." + table + "'.");
        }

        // The catalog tables a statement reads are filled from sqlite_master before it runs.
        private void RefreshCatalog(string sql)
        {
            if (sql.IndexOf("sys", StringComparison.OrdinalIgnoreCase) < 0 && sql.IndexOf("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase) < 0)
                return;
            foreach (string[] table in mCatalog)
            {
                if (sql.IndexOf(table[0], StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    Exec("delete from " + table[0]);
                    Exec("insert into " + table[0] + " select * from __v_" + table[0]);
                }
            }
            if (sql.IndexOf("sys_databases", StringComparison.OrdinalIgnoreCase) < 0)
                return;
            Exec("delete from sys_databases");
            List<string> names = mServer.DatabaseNames();
            for (int i = 0; i < names.Count; i++)
                Exec("insert into sys_databases values (" + Token.Str(names[i]).Text + ", " + (i + 1) + ")");
        }

        private object Scalar(string sql, IDictionary<string, object> parameters)
        {
            RefreshCatalog(sql);
            using (SqliteCommand cmd = Command(sql, parameters))
                return cmd.ExecuteScalar();
        }

        private SqliteCommand Command(string sql, IDictionary<string, object> parameters)
        {
            SqliteCommand cmd = new SqliteCommand(sql, mConnection);
            HashSet<string> bound = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match m in mParam.Matches(sql))
            {
                object value;
                if (parameters != null && bound.Add(m.Value) && parameters.TryGetValue(m.Value, out value))
                    cmd.Parameters.Add(new SqliteParameter(m.Value, Values.ToSqlite(value)));
            }
            return cmd;
        }

        private void RunSqlite(string sql, IDictionary<string, object> parameters, TdsWriter w, bool fmtOnly, ref bool rows, ref long count)
        {
            using (SqliteCommand cmd = Command(sql, parameters))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                if (r.FieldCount == 0)
                {
                    count = Math.Max(r.RecordsAffected, 0);
                    return;
                }
                rows = true;
                count = WriteResult(r, w, fmtOnly, sql);
            }
        }

        private int WriteResult(SqliteDataReader r, TdsWriter w, bool fmtOnly, string sql)
        {
            int n = r.FieldCount;
            string[] declared = new string[n];
            string[] names = new string[n];
            string[] origins = null;
            bool[] unnamed = null;
            bool[] identities = new bool[n];
            for (int i = 0; i < n; i++)
            {
                declared[i] = r.GetDataTypeName(i);
                names[i] = r.GetName(i);
                bool identity = declared[i] == "INTEGER";
                identities[i] = identity;
                bool expression = names[i].IndexOf('(') >= 0 || names[i].IndexOf(' ') >= 0;
                if (string.IsNullOrEmpty(declared[i]) || identity || expression)
                {
                    if (origins == null)
                    {
                        origins = ResultTypes.Find(sql, n, ColumnType, out unnamed) ?? new string[n];
                        unnamed = unnamed ?? new bool[n];
                    }
                    if (string.IsNullOrEmpty(declared[i]) || identity)
                        declared[i] = origins[i] ?? (identity ? IdentityType(sql, names[i]) : null);
                    // SQL Server gives an expression without an alias no name.
                    if (unnamed[i])
                        names[i] = string.Empty;
                }
            }
            List<object[]> rows = new List<object[]>();
            while (!fmtOnly && r.Read())
            {
                object[] row = new object[n];
                for (int i = 0; i < n; i++)
                    row[i] = Values.GetRaw(r, i);
                rows.Add(row);
            }
            List<Column> columns = new List<Column>();
            for (int i = 0; i < n; i++)
            {
                columns.Add(Values.MakeColumn(names[i], declared[i], rows, i));
                columns[i].Identity = identities[i];
            }
            // Every value is converted before anything is written, so a failed conversion leaves no half row.
            foreach (object[] row in rows)
            {
                for (int i = 0; i < n; i++)
                {
                    try
                    {
                        row[i] = Values.Coerce(columns[i].Kind, row[i]);
                    }
                    catch (Exception e)
                    {
                        throw new SqlError(245, "Conversion failed for column '" + names[i] + "' (" + columns[i].Kind + "): " + e.Message);
                    }
                }
            }
            w.ColMetadata(columns);
            foreach (object[] row in rows)
                w.Row(columns, row);
            return rows.Count;
        }

        // An INTEGER result column comes from an identity column of one of the query's tables.
        private string IdentityType(string sql, string column)
        {
            List<Token> t = Token.Parse(sql);
            int from = t.FindIndex(x => x.Is("from"));
            if (from < 0)
                return null;
            foreach (string table in new HashSet<string>(ResultTypes.Tables(t, from).Values, StringComparer.OrdinalIgnoreCase))
            {
                string type = ColumnType(table, column);
                if (type != null)
                    return type;
            }
            return null;
        }

        private string ColumnType(string table, string column)
        {
            using (SqliteCommand cmd = new SqliteCommand("select ifnull(identitytype(m.sql, p.name, p.type), p.type) from (select name, sql from sqlite_master union all select name, sql from sqlite_temp_master) m join pragma_table_info(m.name) p " +
                "where m.name = @t collate nocase and p.name = @c collate nocase", mConnection))
            {
                cmd.Parameters.Add(new SqliteParameter("@t", table));
                cmd.Parameters.Add(new SqliteParameter("@c", column));
                return cmd.ExecuteScalar() as string;
            }
        }

        public void ExecuteProcedure(TdsSession session, string name, IDictionary<string, object> parameters, TdsWriter w)
        {
            Enter(session);
            try
            {
                // Only sp_tables and the sp_tablecollations family are answered. Any other
                // procedure gives 2812 here, including ones SQL Server itself provides, such as
                // sp_help.
                string proc = name.ToLowerInvariant();
                string sql;
                if (proc == "sp_tables")
                {
                    object types;
                    string filter = parameters.TryGetValue("@table_type", out types) && types != null ? ((string)types).ToUpperInvariant() : "'TABLE','VIEW'";
                    string inList = (filter.Contains("'TABLE'") ? "'table'," : string.Empty) + (filter.Contains("'VIEW'") ? "'view'," : string.Empty) + "''";
                    sql = "select " + Token.Str(Name).Text + " as TABLE_QUALIFIER, 'dbo' as TABLE_OWNER, name as TABLE_NAME, " +
                        "case type when 'table' then 'TABLE' else 'VIEW' end as TABLE_TYPE, cast(null as varchar) as REMARKS " +
                        "from sqlite_master where type in (" + inList + ") and name not like 'sqlite_%' order by name";
                }
                else if (proc.StartsWith("sp_tablecollations", StringComparison.Ordinal))
                {
                    object obj;
                    parameters.TryGetValue("@object", out obj);
                    if (obj == null)
                        parameters.TryGetValue("@0", out obj);
                    string table = Regex.Replace((string)obj ?? string.Empty, @"^.*\.", string.Empty).Trim('[', ']');
                    // tds_collation and collation are always null here, while SQL Server gives the
                    // collation of each character column.
                    sql = "select p.cid + 1 as colid, p.name as name, cast(null as blob) as tds_collation, cast(null as varchar) as collation " +
                        "from pragma_table_info(" + Token.Str(table).Text + ") p order by p.cid";
                }
                else
                    throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
                bool rows = false;
                long count = 0;
                RunSqlite(sql, null, w, false, ref rows, ref count);
                w.Done(0xFF, DoneCount | DoneMore, 0xC1, count);
            }
            catch (SqlError e)
            {
                w.Error(e.Number, 16, e.Message);
            }
            catch (SqliteException e)
            {
                SqlError err = Translate(e);
                w.Error(err.Number, 16, err.Message);
            }
            finally
            {
                Leave();
            }
        }

        public long BulkLoad(TdsSession session, BulkInsert bulk, TdsReader r)
        {
            Enter(session);
            try
            {
                if (r.Byte() != 0x81)
                    throw new SqlError(4804, "Bulk load data without column metadata");
                int n = r.UShort();
                TypeInfo[] types = new TypeInfo[n];
                string[] names = new string[n];
                for (int i = 0; i < n; i++)
                {
                    r.Int();
                    r.UShort();
                    types[i] = r.ReadTypeInfo();
                    if (types[i].Type == 0x22 || types[i].Type == 0x23 || types[i].Type == 0x63)
                    {
                        int parts = r.Byte();
                        for (int j = 0; j < parts; j++)
                            r.Unicode(r.UShort());
                    }
                    names[i] = r.BVarChar();
                }
                StringBuilder sql = new StringBuilder("insert into [" + bulk.Table + "] (");
                for (int i = 0; i < n; i++)
                    sql.Append(i == 0 ? "[" : ", [").Append(names[i]).Append(']');
                sql.Append(") values (");
                for (int i = 0; i < n; i++)
                    sql.Append(i == 0 ? "@b" : ", @b").Append(i);
                sql.Append(')');

                long count = 0;
                Exec("savepoint bulk");
                try
                {
                    count = BulkRows(r, sql.ToString(), types, n);
                }
                catch (Exception)
                {
                    Exec("rollback to bulk");
                    Exec("release bulk");
                    throw;
                }
                Exec("release bulk");
                return count;
            }
            finally
            {
                Leave();
            }
        }

        private long BulkRows(TdsReader r, string sql, TypeInfo[] types, int n)
        {
            long count = 0;
            while (!r.EOF && r.Peek() == 0xD1)
            {
                r.Byte();
                using (SqliteCommand cmd = new SqliteCommand(sql, mConnection))
                {
                    for (int i = 0; i < n; i++)
                    {
                        object value;
                        if (types[i].Type == 0x22 || types[i].Type == 0x23 || types[i].Type == 0x63)
                        {
                            int ptr = r.Byte();
                            if (ptr == 0)
                                value = null;
                            else
                            {
                                r.Bytes(ptr + 8);
                                value = r.ReadValue(types[i]);
                            }
                        }
                        else
                            value = r.ReadValue(types[i]);
                        cmd.Parameters.Add(new SqliteParameter("@b" + i, Values.ToSqlite(value)));
                    }
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (SqliteException e)
                    {
                        throw Translate(e);
                    }
                }
                count++;
            }
            return count;
        }
    }
}
