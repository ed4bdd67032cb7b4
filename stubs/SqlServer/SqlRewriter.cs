// Stand-in for SQL Server: a TDS server over SQLite (see Program.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>
    /// Splits a T-SQL batch into statements and rewrites the forms this code base emits into SQLite SQL.
    /// </summary>
    internal static class SqlRewriter
    {
        /// <summary>A SQLite statement starting with this marker may fail without failing the batch.</summary>
        public const string Optional = "--optional\n";

        /// <summary>Marks an added column that is to be NOT NULL (see Database.AddNotNullColumn).</summary>
        public const string NotNull = "/*NOTNULL*/";

        private static readonly HashSet<string> mStarts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "select", "insert", "update", "delete", "create", "alter", "drop", "truncate", "if", "declare", "set",
            "exec", "execute", "use", "begin", "commit", "rollback", "print", "with"
        };

        private static readonly Regex mCompactDate = new Regex(@"^(\d{4})(\d{2})(\d{2})( \d{1,2}:\d{2}(:\d{2}(\.\d+)?)?)?$");

        public static List<Statement> Split(string sql)
        {
            List<Statement> result = new List<Statement>();
            List<Token> tokens = Token.Parse(sql);
            Statement cur = new Statement();
            Statement pendingIf = null;
            int depth = 0;
            bool selectSeen = false;
            bool valuesSeen = false;
            for (int ti = 0; ti < tokens.Count; ti++)
            {
                Token t = tokens[ti];
                Token after = ti + 1 < tokens.Count ? tokens[ti + 1] : null;
                if (t.Text == ";" && t.Kind == TokenKind.Op)
                {
                    Flush(result, ref cur, ref pendingIf);
                    selectSeen = valuesSeen = false;
                    continue;
                }
                if (depth == 0 && cur.Tokens.Count > 0 && t.Kind == TokenKind.Word && mStarts.Contains(t.Text) && StartsStatement(t, after, cur, selectSeen, valuesSeen))
                {
                    Flush(result, ref cur, ref pendingIf);
                    selectSeen = valuesSeen = false;
                }
                if (t.Text == "(" && t.Kind == TokenKind.Op)
                    depth++;
                else if (t.Text == ")" && t.Kind == TokenKind.Op)
                    depth--;
                else if (depth == 0 && t.Is("select"))
                    selectSeen = true;
                else if (depth == 0 && t.Is("values"))
                    valuesSeen = true;
                cur.Tokens.Add(t);
            }
            Flush(result, ref cur, ref pendingIf);
            return result;
        }

        private static bool StartsStatement(Token t, Token after, Statement cur, bool selectSeen, bool valuesSeen)
        {
            string kind = cur.Keyword;
            Token prev = cur.Tokens[cur.Tokens.Count - 1];
            if (kind == "if")
                return cur.Tokens.Count > 1 && !prev.Is("not") && !prev.Is("exists");
            if (kind == "begin" || kind == "commit" || kind == "rollback")
                return !prev.Is("begin") && !prev.Is("commit") && !prev.Is("rollback");
            if (t.Is("select"))
            {
                if (prev.Is("union") || prev.Is("all") || prev.Is("except") || prev.Is("intersect"))
                    return false;
                if ((kind == "insert" && !valuesSeen) || kind == "create" || kind == "alter" || kind == "with")
                    return selectSeen;
                return true;
            }
            if (t.Is("set"))
                return kind != "update" && kind != "alter";
            if (t.Is("with"))
                return false;
            if (kind == "alter" && (t.Is("drop") || t.Is("alter")))
                return after != null && (after.Is("table") || after.Is("view") || after.Is("index") || after.Is("database"));
            if (prev.Is("on"))
                return false;
            if (kind == "with" && !selectSeen && (t.Is("insert") || t.Is("update") || t.Is("delete")))
                return false;
            return true;
        }

        private static void Flush(List<Statement> result, ref Statement cur, ref Statement pendingIf)
        {
            if (cur.Tokens.Count == 0)
                return;
            if (cur.Keyword == "if")
            {
                cur.IfCondition = cur.Tokens.GetRange(1, cur.Tokens.Count - 1);
                cur.Tokens = new List<Token>();
                result.Add(cur);
                if (pendingIf != null)
                    pendingIf.Body = cur;
                pendingIf = cur;
            }
            else if (pendingIf != null)
            {
                pendingIf.Body = cur;
                pendingIf = null;
            }
            else
                result.Add(cur);
            cur = new Statement();
        }

        /// <summary>Rewrites one statement (not an IF) into one or more SQLite statements.</summary>
        public static List<string> Rewrite(List<Token> source, IDictionary<string, object> parameters, bool inTransaction, Func<string, string, string> columnType)
        {
            List<Token> tokens = Common(source, parameters, inTransaction, columnType);
            List<string> result = new List<string>();
            string kind = tokens.Count == 0 ? string.Empty : tokens[0].Text.ToLowerInvariant();
            if (kind == "create" && FindWord(tokens, 1, "table") == 1)
                CreateTable(tokens, result);
            else if (kind == "create" && FindWord(tokens, 1, "index") >= 1 && FindWord(tokens, 1, "index") <= 3)
                CreateIndex(tokens, result);
            else if (kind == "drop" && tokens.Count > 2 && tokens[1].Is("index"))
                result.Add("drop index " + tokens[tokens.Count > 3 && tokens[3].Text == "." ? 4 : 2].Text);
            else if (kind == "alter" && tokens.Count > 2 && tokens[1].Is("table"))
                AlterTable(tokens, result);
            else if (kind == "alter" && tokens.Count > 2 && tokens[1].Is("view"))
            {
                result.Add("drop view if exists " + tokens[2].Text);
                tokens[0] = Token.Word("create");
                result.Add(Token.Join(tokens));
            }
            else if (kind == "update" && FindTop(tokens, "from") > 0)
                UpdateFrom(tokens, result);
            else if (kind == "delete" && DeleteJoin(tokens, result))
            {
            }
            else if (kind == "truncate")
            {
                Token table = tokens[tokens.Count - 1];
                result.Add("delete from " + table.Text);
                result.Add(Optional + "delete from sqlite_sequence where name = " + Token.Str(table.Name).Text);
            }
            else
                result.Add(Token.Join(tokens));
            return result;
        }

        /// <summary>Rewrites an expression (an IF condition) into a SQLite query that returns 1 or 0.</summary>
        public static string RewriteCondition(List<Token> condition, IDictionary<string, object> parameters, bool inTransaction, Func<string, string, string> columnType)
        {
            List<Token> tokens = Common(condition, parameters, inTransaction, columnType);
            return "select case when " + Token.Join(tokens) + " then 1 else 0 end";
        }

        private static List<Token> Common(List<Token> source, IDictionary<string, object> parameters, bool inTransaction, Func<string, string, string> columnType)
        {
            List<Token> tokens = new List<Token>();
            for (int i = 0; i < source.Count; i++)
            {
                Token t = source[i];
                Token next = i + 1 < source.Count ? source[i + 1] : null;
                if (t.Kind == TokenKind.String)
                {
                    Match m = mCompactDate.Match(t.StringValue);
                    // Any string literal of eight digits, date or not, gets dashes: '12345678'
                    // becomes '1234-56-78', whereas SQL Server keeps a literal as written until it
                    // is converted.
                    if (m.Success)
                        t = Token.Str(m.Groups[1].Value + "-" + m.Groups[2].Value + "-" + m.Groups[3].Value + m.Groups[4].Value);
                    tokens.Add(t);
                    continue;
                }
                if ((t.Kind == TokenKind.Word || t.Kind == TokenKind.Quoted) && next != null && next.Text == "." && (i == 0 || source[i - 1].Text != "."))
                {
                    string name = t.Name.ToLowerInvariant();
                    if (name == "dbo")
                    {
                        i++;
                        continue;
                    }
                    if ((name == "sys" || name == "information_schema") && i + 2 < source.Count)
                    {
                        tokens.Add(Token.Word(t.Name + "_" + source[i + 2].Name));
                        i += 2;
                        continue;
                    }
                    if (i + 2 < source.Count && source[i + 2].Text == ".")
                    {
                        // database..object and database.dbo.object name the current database.
                        i += 2;
                        if (i + 2 < source.Count && source[i + 1].Is("dbo") && source[i + 2].Text == ".")
                            i += 2;
                        continue;
                    }
                }
                if (t.Kind == TokenKind.Var)
                {
                    switch (t.Text.ToLowerInvariant())
                    {
                        case "@@identity":
                            // last_insert_rowid also answers after an insert into a table with no
                            // identity column, where SQL Server's @@IDENTITY gives null.
                            AddWords(tokens, "last_insert_rowid", "(", ")");
                            continue;
                        case "@@rowcount":
                            // SQLite's changes() counts only rows changed by the last INSERT,
                            // UPDATE or DELETE, whereas SQL Server's @@ROWCOUNT also counts the
                            // rows a SELECT returns.
                            AddWords(tokens, "changes", "(", ")");
                            continue;
                        case "@@trancount":
                            // Nested transactions are not counted: the value is 1 inside a
                            // transaction and 0 outside, unlike SQL Server, where each BEGIN
                            // TRANSACTION adds one.
                            tokens.Add(new Token(TokenKind.Number, inTransaction ? "1" : "0"));
                            continue;
                    }
                }
                if (t.Kind == TokenKind.Word && next != null && next.Text == "(")
                {
                    string fn = t.Text.ToLowerInvariant();
                    if (fn == "scope_identity")
                    {
                        tokens.Add(Token.Word("last_insert_rowid"));
                        continue;
                    }
                    if (fn == "isnull")
                    {
                        tokens.Add(Token.Word("ifnull"));
                        continue;
                    }
                    if (fn == "substring")
                    {
                        // SQLite's substr counts a negative start from the end of the string,
                        // unlike SQL Server's SUBSTRING.
                        tokens.Add(Token.Word("substr"));
                        continue;
                    }
                    if ((fn == "datediff" || fn == "datepart" || fn == "datename" || fn == "dateadd") && i + 2 < source.Count && source[i + 2].Kind == TokenKind.Word)
                    {
                        tokens.Add(t);
                        tokens.Add(next);
                        tokens.Add(Token.Str(source[i + 2].Text.ToLowerInvariant()));
                        i += 2;
                        continue;
                    }
                }
                // GROUP BY ALL loses ALL, so groups with no row passing the WHERE clause are left
                // out, unlike SQL Server, which returns them with null aggregates.
                if (t.Is("all") && tokens.Count > 0 && tokens[tokens.Count - 1].Is("by"))
                    continue;
                if (t.Is("max") && next != null && next.Text == ")" && tokens.Count > 0 && tokens[tokens.Count - 1].Text == "(")
                {
                    tokens.Add(new Token(TokenKind.Number, "2147483647"));
                    continue;
                }
                // Table hints such as nolock and updlock are dropped, so they change no locking or
                // isolation here.
                if (t.Is("with") && next != null && next.Text == "(" && i > 0 && (source[i - 1].Kind == TokenKind.Quoted || source[i - 1].Kind == TokenKind.Word) && IsTableHint(source, i + 2))
                {
                    i = Close(source, i + 1);
                    continue;
                }
                tokens.Add(t);
            }

            if (tokens.Count > 1 && tokens[0].Is("insert") && !tokens[1].Is("into"))
                tokens.Insert(1, Token.Word("into"));
            ObjectFunctions(tokens);
            Convert(tokens);
            Top(tokens);
            Concat(tokens, new Operands(tokens, parameters, columnType));
            Xor(tokens);
            return tokens;
        }

        /// <summary>Index of a word at depth 0, or -1.</summary>
        private static int FindTop(List<Token> tokens, string word)
        {
            int depth = 0;
            for (int i = 0; i < tokens.Count; i++)
            {
                if (tokens[i].Kind == TokenKind.Op && tokens[i].Text == "(") depth++;
                else if (tokens[i].Kind == TokenKind.Op && tokens[i].Text == ")") depth--;
                else if (depth == 0 && tokens[i].Is(word)) return i;
            }
            return -1;
        }

        // The table an alias of a FROM clause stands for.
        private static Token TableOf(List<Token> from, Token alias)
        {
            for (int i = 1; i < from.Count; i++)
            {
                if (from[i].Kind != TokenKind.Quoted && from[i].Kind != TokenKind.Word)
                    continue;
                if (!string.Equals(from[i].Name, alias.Name, StringComparison.OrdinalIgnoreCase))
                    continue;
                int t = from[i - 1].Is("as") ? i - 2 : i - 1;
                if (t >= 0 && (from[t].Kind == TokenKind.Quoted || from[t].Kind == TokenKind.Word) && !from[t].Is("from") && !from[t].Is("join"))
                    return from[t];
                return from[i];
            }
            return alias;
        }

        // update [a] set ... from [T] [a] join ... where ...  ->  update [T] set c = u.v from (select a.rowid, ...) u where ...
        private static void UpdateFrom(List<Token> tokens, List<string> result)
        {
            Token target = tokens[1];
            int setAt = FindTop(tokens, "set");
            int fromAt = FindTop(tokens, "from");
            tokens.Insert(fromAt, new Token(TokenKind.Op, ")"));
            tokens.Insert(setAt + 1, new Token(TokenKind.Op, "("));
            fromAt += 2;
            List<List<Token>> sets = SplitList(tokens, setAt + 1, fromAt - 1);
            List<Token> rest = tokens.GetRange(fromAt, tokens.Count - fromAt);
            Token table = TableOf(rest, target);
            List<string> assigns = new List<string>();
            List<string> values = new List<string>();
            for (int i = 0; i < sets.Count; i++)
            {
                int eq = FindOp(sets[i], 0, "=");
                assigns.Add(sets[i][eq - 1].Text + " = __u.__c" + i);
                values.Add(Token.Join(sets[i].GetRange(eq + 1, sets[i].Count - eq - 1)) + " as __c" + i);
            }
            result.Add("update " + table.Text + " set " + string.Join(" , ", assigns) + " from ( select " + target.Text + " . rowid as __rid , " +
                string.Join(" , ", values) + " " + Token.Join(rest) + " ) as __u where " + table.Text + " . rowid = __u . __rid");
        }

        // delete from [T] [a] join ... where ... / delete [a] from [T] [a] ...  ->  delete from [T] where rowid in (select a.rowid ...)
        private static bool DeleteJoin(List<Token> tokens, List<string> result)
        {
            int fromAt = FindTop(tokens, "from");
            Token target;
            List<Token> rest;
            if (fromAt == 1)
            {
                if (tokens.Count <= 3 || tokens[3].Is("where"))
                    return false;
                rest = tokens.GetRange(1, tokens.Count - 1);
                int a = tokens[3].Is("as") ? 4 : 3;
                target = tokens[3].Is("left") || tokens[3].Is("inner") || tokens[3].Is("join") ? tokens[2] : tokens[a];
            }
            else if (fromAt == 2)
            {
                target = tokens[1];
                rest = tokens.GetRange(2, tokens.Count - 2);
            }
            else
                return false;
            Token table = TableOf(rest, target);
            result.Add("delete from " + table.Text + " where rowid in ( select " + target.Text + " . rowid " + Token.Join(rest) + " )");
            return true;
        }

        // a ^ b -> ((a) | (b)) - ((a) & (b))
        private static void Xor(List<Token> tokens)
        {
            for (int i = 1; i + 1 < tokens.Count; i++)
            {
                if (tokens[i].Kind != TokenKind.Op || tokens[i].Text != "^")
                    continue;
                // Only the token or parenthesised group next to ^ becomes an operand, so x + y ^ z
                // turns into x + (y xor z), while SQL Server, where + and ^ share one precedence
                // level, evaluates (x + y) ^ z.
                int leftStart = i - 1;
                if (tokens[leftStart].Text == ")")
                {
                    int depth = 0;
                    for (int j = i - 1; j >= 0; j--)
                    {
                        if (tokens[j].Text == ")") depth++;
                        else if (tokens[j].Text == "(" && --depth == 0)
                        {
                            leftStart = j > 0 && tokens[j - 1].Kind == TokenKind.Word ? j - 1 : j;
                            break;
                        }
                    }
                }
                int rightEnd = i + 1;
                if (tokens[rightEnd].Kind == TokenKind.Word && rightEnd + 1 < tokens.Count && tokens[rightEnd + 1].Text == "(")
                    rightEnd = Close(tokens, rightEnd + 1);
                else if (tokens[rightEnd].Text == "(")
                    rightEnd = Close(tokens, rightEnd);
                string a = Token.Join(tokens.GetRange(leftStart, i - leftStart));
                string b = Token.Join(tokens.GetRange(i + 1, rightEnd - i));
                List<Token> xor = Token.Parse("( ( ( " + a + " ) | ( " + b + " ) ) - ( ( " + a + " ) & ( " + b + " ) ) )");
                tokens.RemoveRange(leftStart, rightEnd - leftStart + 1);
                tokens.InsertRange(leftStart, xor);
                i = leftStart + xor.Count - 1;
            }
        }

        private static bool IsTableHint(List<Token> tokens, int i)
        {
            return i < tokens.Count && (tokens[i].Is("nolock") || tokens[i].Is("rowlock") || tokens[i].Is("updlock") ||
                tokens[i].Is("holdlock") || tokens[i].Is("tablock") || tokens[i].Is("readpast") || tokens[i].Is("index"));
        }

        private static void AddWords(List<Token> tokens, params string[] words)
        {
            foreach (string w in words)
                tokens.Add(new Token(w == "(" || w == ")" ? TokenKind.Op : TokenKind.Word, w));
        }

        /// <summary>Index of the ")" that closes the "(" at open.</summary>
        public static int Close(List<Token> tokens, int open)
        {
            int depth = 0;
            for (int i = open; i < tokens.Count; i++)
            {
                if (tokens[i].Kind != TokenKind.Op)
                    continue;
                if (tokens[i].Text == "(")
                    depth++;
                else if (tokens[i].Text == ")" && --depth == 0)
                    return i;
            }
            return tokens.Count - 1;
        }

        private static int FindWord(List<Token> tokens, int from, string word)
        {
            for (int i = from; i < tokens.Count; i++)
                if (tokens[i].Is(word))
                    return i;
            return -1;
        }

        /// <summary>Splits the tokens between open+1 and close-1 at top-level commas.</summary>
        private static List<List<Token>> SplitList(List<Token> tokens, int open, int close)
        {
            List<List<Token>> parts = new List<List<Token>>();
            List<Token> cur = new List<Token>();
            int depth = 0;
            for (int i = open + 1; i < close; i++)
            {
                Token t = tokens[i];
                if (t.Kind == TokenKind.Op && t.Text == "(")
                    depth++;
                else if (t.Kind == TokenKind.Op && t.Text == ")")
                    depth--;
                else if (depth == 0 && t.Kind == TokenKind.Op && t.Text == ",")
                {
                    parts.Add(cur);
                    cur = new List<Token>();
                    continue;
                }
                cur.Add(t);
            }
            if (cur.Count > 0)
                parts.Add(cur);
            return parts;
        }

        // object_id('[t]') and OBJECTPROPERTY(id, 'IsUserTable') answered from sqlite_master.
        private static void ObjectFunctions(List<Token> tokens)
        {
            for (int i = tokens.Count - 2; i >= 0; i--)
            {
                if (tokens[i].Kind != TokenKind.Word || tokens[i + 1].Text != "(")
                    continue;
                string fn = tokens[i].Text.ToLowerInvariant();
                if (fn != "object_id" && fn != "objectproperty" && fn != "object_name" && fn != "columnproperty" && fn != "type_name" &&
                    fn != "schema_name" && fn != "object_schema_name" && fn != "db_name" && fn != "user_name" && fn != "suser_sname")
                    continue;
                int close = Close(tokens, i + 1);
                List<List<Token>> args = SplitList(tokens, i + 1, close);
                // object_id below matches tables and views by name in any schema and ignores its
                // type argument, so procedures and other objects give null, unlike SQL Server.
                string sql;
                // These give fixed values whatever their arguments, unlike SQL Server, which
                // reports the actual schema, user or login.
                if (fn == "schema_name" || fn == "object_schema_name" || fn == "user_name")
                    sql = "'dbo'";
                else if (fn == "suser_sname")
                    sql = "'sa'";
                else if (fn == "db_name")
                    sql = "( select name from __db )";
                else if (fn == "type_name")
                    sql = "( select name from sys_types where user_type_id = ( " + Token.Join(args[0]) + " ) )";
                else if (fn == "columnproperty")
                {
                    string prop = args.Count > 2 && args[2].Count == 1 && args[2][0].Kind == TokenKind.String ? args[2][0].StringValue.ToLowerInvariant() : string.Empty;
                    // Any property other than AllowsNull, Precision and Scale is answered from
                    // is_identity, where SQL Server answers that property or gives null.
                    string column = prop == "allowsnull" ? "is_nullable" : prop == "precision" ? "precision" : prop == "scale" ? "scale" : "is_identity";
                    sql = "( select " + column + " from sys_columns where object_id = ( " + Token.Join(args[0]) + " ) and name = ( " + Token.Join(args[1]) + " ) )";
                }
                else if (fn == "object_name")
                    sql = "( select name from sqlite_master where rowid = ( " + Token.Join(args[0]) + " ) )";
                else if (fn == "object_id")
                    sql = "( select rowid from sqlite_master where type in ( 'table' , 'view' ) and lower ( name ) = lower ( objectname ( " + Token.Join(args[0]) + " ) ) )";
                else
                {
                    string prop = args.Count > 1 && args[1].Count == 1 && args[1][0].Kind == TokenKind.String ? args[1][0].StringValue.ToLowerInvariant() : string.Empty;
                    // Every property but IsView asks whether the object is a table:
                    // OBJECTPROPERTY(id, 'IsProcedure') gives 1 for a table here, unlike SQL
                    // Server.
                    string type = prop == "isview" ? "view" : "table";
                    sql = "( select count ( * ) from sqlite_master where rowid = ( " + Token.Join(args[0]) + " ) and type = '" + type + "' )";
                }
                tokens.RemoveRange(i, close - i + 1);
                tokens.InsertRange(i, Token.Parse(sql));
            }
        }

        // convert(type, expr[, style]) -> cast(expr as type)
        private static void Convert(List<Token> tokens)
        {
            for (int i = tokens.Count - 2; i >= 0; i--)
            {
                if (!tokens[i].Is("convert") || tokens[i + 1].Text != "(")
                    continue;
                int close = Close(tokens, i + 1);
                List<List<Token>> args = SplitList(tokens, i + 1, close);
                if (args.Count < 2)
                    continue;
                List<Token> cast = new List<Token>();
                AddWords(cast, "cast", "(");
                // The style argument is dropped, so convert(varchar, d, 112) gives what a plain
                // cast gives, not the style 112 format of SQL Server.
                cast.AddRange(args[1]);
                cast.Add(Token.Word("as"));
                cast.AddRange(args[0]);
                AddWords(cast, ")");
                tokens.RemoveRange(i, close - i + 1);
                tokens.InsertRange(i, cast);
            }
        }

        // select [distinct] top (n) ... -> select [distinct] ... limit n
        private static void Top(List<Token> tokens)
        {
            for (int i = tokens.Count - 1; i >= 0; i--)
            {
                if (!tokens[i].Is("select"))
                    continue;
                int at = i + 1;
                if (at < tokens.Count && (tokens[at].Is("distinct") || tokens[at].Is("all")))
                    at++;
                if (at >= tokens.Count || !tokens[at].Is("top"))
                    continue;
                int end;
                List<Token> count;
                if (tokens[at + 1].Text == "(")
                {
                    end = Close(tokens, at + 1);
                    count = tokens.GetRange(at + 1, end - at);
                }
                else
                {
                    end = at + 1;
                    count = tokens.GetRange(at + 1, 1);
                }
                // Any percent value is removed with no limit, so top 10 percent returns every row
                // here, unlike SQL Server.
                bool percent = end + 1 < tokens.Count && tokens[end + 1].Is("percent");
                if (percent)
                    end++;
                // WITH TIES is dropped, so rows tied with the last one on the ORDER BY are not
                // added as SQL Server adds them.
                if (end + 2 < tokens.Count && tokens[end + 1].Is("with") && tokens[end + 2].Is("ties"))
                    end += 2;
                tokens.RemoveRange(at, end - at + 1);
                // "top 100 percent" (views with order by) limits nothing.
                if (percent)
                    continue;

                int depth = 0;
                int pos = at;
                for (; pos < tokens.Count; pos++)
                {
                    Token t = tokens[pos];
                    if (t.Kind != TokenKind.Op && !(depth == 0 && (t.Is("union") || t.Is("except") || t.Is("intersect"))))
                        continue;
                    if (t.Kind != TokenKind.Op)
                        break;
                    if (t.Text == "(")
                        depth++;
                    else if (t.Text == ")" && --depth < 0)
                        break;
                }
                List<Token> limit = new List<Token>();
                limit.Add(Token.Word("limit"));
                limit.AddRange(count);
                tokens.InsertRange(pos, limit);
            }
        }

        // "+" between strings is "||" in SQLite: decided from literals, char casts, string parameters and char columns.
        private static void Concat(List<Token> tokens, Operands operands)
        {
            for (int i = 1; i + 1 < tokens.Count; i++)
            {
                if (tokens[i].Kind != TokenKind.Op || tokens[i].Text != "+")
                    continue;
                if (operands.IsStringEnd(i - 1) || operands.IsStringStart(i + 1))
                    tokens[i] = new Token(TokenKind.Op, "||");
            }
        }

        // identity columns become INTEGER PRIMARY KEY AUTOINCREMENT (named after the PK constraint);
        // primary key and unique constraints become named unique indexes.
        private static void CreateTable(List<Token> tokens, List<string> result)
        {
            Token table = tokens[2];
            int open = 3;
            int close = Close(tokens, open);
            List<List<Token>> defs = SplitList(tokens, open, close);
            List<string> indexes = new List<string>();
            string identityColumn = null;
            List<Token> identityDef = null;
            string pkName = "PK_" + table.Name;
            string identityType = "Int";
            foreach (List<Token> def in defs)
            {
                int id = FindWord(def, 1, "identity");
                if (id > 0)
                {
                    identityColumn = def[0].Name;
                    identityDef = def;
                }
            }

            List<string> columns = new List<string>();
            List<string> tableConstraints = new List<string>();
            foreach (List<Token> def in defs)
            {
                bool nonclustered = FindWord(def, 0, "nonclustered") >= 0;
                RemoveWords(def, "clustered", "nonclustered", "rowguidcol");
                string first = def[0].Text.ToLowerInvariant();
                if (def[0].Kind == TokenKind.Word && (first == "constraint" || first == "primary" || first == "unique" || first == "foreign" || first == "check"))
                {
                    string name = first == "constraint" ? def[1].Name : null;
                    int at = first == "constraint" ? 2 : 0;
                    bool pk = def[at].Is("primary");
                    if (!pk && !def[at].Is("unique"))
                    {
                        tableConstraints.Add(Token.Join(def));
                        continue;
                    }
                    int colOpen = FindOp(def, at, "(");
                    List<Token> cols = def.GetRange(colOpen, Close(def, colOpen) - colOpen + 1);
                    if (pk && identityColumn != null && cols.Count == 3 && cols[1].Name == identityColumn)
                    {
                        pkName = name ?? pkName;
                        continue;
                    }
                    // Primary keys and unique constraints become unique indexes, which in SQLite
                    // admit any number of NULLs, unlike SQL Server, where a unique constraint
                    // admits one NULL and a primary key none.
                    indexes.Add(IndexSql(name ?? (pk ? "PK_" : "UQ_") + table.Name, pk ? (nonclustered ? "PK" : "PK*/ /*CL") : "UQ", table, cols));
                    continue;
                }
                if (def == identityDef)
                {
                    int id = FindWord(def, 1, "identity");
                    // The seed and increment of identity(seed, increment) are dropped:
                    // AUTOINCREMENT numbers from one above the largest id used, so identity(100,
                    // 10) still yields 1, 2, 3 on a new table.
                    int end = id + 1 < def.Count && def[id + 1].Text == "(" ? Close(def, id + 1) : id;
                    def.RemoveRange(id, end - id + 1);
                    int pkAt = FindWord(def, 1, "primary");
                    if (pkAt > 0)
                    {
                        int start = pkAt >= 2 && def[pkAt - 2].Is("constraint") ? pkAt - 2 : pkAt;
                        if (start < pkAt)
                            pkName = def[pkAt - 1].Name;
                        def.RemoveRange(start, pkAt + 1 - start + 1);
                    }
                    int typeEnd = 1;
                    if (def.Count > 2 && def[2].Text == "(")
                        typeEnd = Close(def, 2);
                    identityType = def[1].Name;
                    def.RemoveRange(1, typeEnd);
                }
                ColumnDef(def, table, indexes);
                columns.Add(Token.Join(def));
            }
            if (identityColumn != null)
            {
                List<Token> def = identityDef;
                // SQLite needs the type INTEGER here; the comment keeps the SQL Server type for the catalog and results.
                def.InsertRange(1, Token.Parse("INTEGER constraint [" + pkName + "] primary key autoincrement"));
                def.Insert(2, Token.Word("/*" + identityType + "*/"));
                columns[ColumnIndex(defs, identityDef)] = Token.Join(def);
            }
            columns.AddRange(tableConstraints);
            result.Add("create table " + table.Text + " ( " + string.Join(" , ", columns) + " )");
            result.AddRange(indexes);
        }

        // Position of a column definition among the columns (table constraints are not columns).
        private static int ColumnIndex(List<List<Token>> defs, List<Token> column)
        {
            int n = 0;
            foreach (List<Token> def in defs)
            {
                if (def == column)
                    return n;
                string first = def[0].Text.ToLowerInvariant();
                if (!(def[0].Kind == TokenKind.Word && (first == "constraint" || first == "primary" || first == "unique" || first == "foreign" || first == "check")))
                    n++;
            }
            return n;
        }

        private static int FindOp(List<Token> tokens, int from, string op)
        {
            for (int i = from; i < tokens.Count; i++)
                if (tokens[i].Kind == TokenKind.Op && tokens[i].Text == op)
                    return i;
            return -1;
        }

        private static void RemoveWords(List<Token> def, params string[] words)
        {
            def.RemoveAll(t => t.Kind == TokenKind.Word && Array.IndexOf(words, t.Text.ToLowerInvariant()) >= 0);
        }

        private static string IndexSql(string name, string marker, Token table, List<Token> cols)
        {
            return "create unique index [" + name + "] /*" + marker + "*/ on " + table.Text + " " + Token.Join(cols);
        }

        // Column-level "constraint X unique" / "primary key" become indexes; defaults that call functions get
        // parentheses; "collate X" goes.
        private static void ColumnDef(List<Token> def, Token table, List<string> indexes)
        {
            // An explicit collation is dropped, so even a case-sensitive one compares without
            // case; NOCASE folds only ASCII letters, unlike SQL Server's case-insensitive
            // collations, which fold accented letters too.
            int collate = FindWord(def, 1, "collate");
            if (collate > 0 && collate + 1 < def.Count)
                def.RemoveRange(collate, 2);
            // SQL Server compares text without case (the *_CI_AS collations): so does NOCASE.
            string type = def.Count > 1 ? def[1].Name.ToLowerInvariant() : string.Empty;
            if (type.EndsWith("char") || type.EndsWith("text") || type == "sysname")
                def.InsertRange(def.Count > 2 && def[2].Text == "(" ? Close(def, 2) + 1 : 2, Token.Parse("collate nocase"));
            for (int i = 1; i < def.Count; i++)
            {
                if (def[i].Is("default") && i + 1 < def.Count && def[i + 1].Kind == TokenKind.Word && !def[i + 1].Is("null") && i + 2 < def.Count && def[i + 2].Text == "(")
                {
                    int close = Close(def, i + 2);
                    def.Insert(close + 1, new Token(TokenKind.Op, ")"));
                    def.Insert(i + 1, new Token(TokenKind.Op, "("));
                    continue;
                }
                bool unique = def[i].Is("unique");
                bool pk = def[i].Is("primary") && FindWord(def, 0, "identity") < 0;
                if (unique || pk)
                {
                    int start = i;
                    string name = null;
                    if (i >= 2 && def[i - 2].Is("constraint"))
                    {
                        start = i - 2;
                        name = def[i - 1].Name;
                    }
                    int end = pk ? i + 1 : i;
                    def.RemoveRange(start, end - start + 1);
                    i = start - 1;
                    List<Token> cols = Token.Parse("( " + def[0].Text + " )");
                    indexes.Add(IndexSql(name ?? (pk ? "PK_" : "UQ_") + table.Name + "_" + def[0].Name, pk ? "PK" : "UQ", table, cols));
                }
            }
        }

        // create [unique] [clustered] index I on T (cols) [include (...)] [with (...)] [on fg]
        private static void CreateIndex(List<Token> tokens, List<string> result)
        {
            bool clustered = FindWord(tokens, 0, "clustered") >= 0;
            RemoveWords(tokens, "clustered", "nonclustered");
            int on = FindWord(tokens, 1, "on");
            int open = FindOp(tokens, on, "(");
            int close = Close(tokens, open);
            string name = tokens[on - 1].Text;
            bool dropExisting = false;
            List<Token> includes = new List<Token>();
            for (int i = close + 1; i < tokens.Count; i++)
            {
                if (tokens[i].Is("drop_existing"))
                    dropExisting = true;
                // Included columns are kept as comments in the stored text (one per column, in order) for sys.index_columns.
                if (tokens[i].Is("include"))
                    for (i++; i < tokens.Count && !tokens[i].Is(")"); i++)
                        if (tokens[i].Kind != TokenKind.Op)
                            includes.Add(Token.Word("/*INC[" + tokens[i].Name + "]*/"));
            }
            // WITH options and an ON filegroup after the column list are dropped; of them only
            // drop_existing acts, so IGNORE_DUP_KEY no longer turns a duplicate insert into a
            // warning.
            tokens.RemoveRange(close + 1, tokens.Count - close - 1);
            if (dropExisting)
                result.Add("drop index if exists " + name);
            tokens.InsertRange(on, includes);
            if (clustered)
                tokens.Insert(on, Token.Word("/*CL*/"));
            result.Add(Token.Join(tokens));
        }

        // alter table T add ... / alter column / add constraint / drop constraint / drop column
        private static void AlterTable(List<Token> tokens, List<string> result)
        {
            Token table = tokens[2];
            string prefix = "alter table " + table.Text + " ";
            if (tokens.Count < 4)
                return;
            // ALTER COLUMN is accepted and does nothing, unlike SQL Server, which changes the
            // column's type or nullability.
            if (tokens[3].Is("alter"))
                return;
            if (tokens[3].Is("drop"))
            {
                // Dropping a constraint drops an index of that name, with no error when none
                // exists, unlike SQL Server; foreign key and check constraints stay on the table.
                if (tokens[4].Is("constraint"))
                    result.Add("drop index if exists " + tokens[5].Text);
                else
                    result.Add(Token.Join(tokens));
                return;
            }
            if (!tokens[3].Is("add"))
            {
                result.Add(Token.Join(tokens));
                return;
            }
            tokens.Insert(tokens.Count, new Token(TokenKind.Op, ")"));
            tokens.Insert(4, new Token(TokenKind.Op, "("));
            foreach (List<Token> def in SplitList(tokens, 4, tokens.Count - 1))
            {
                bool nonclustered = FindWord(def, 0, "nonclustered") >= 0;
                RemoveWords(def, "clustered", "nonclustered");
                if (def[0].Is("constraint"))
                {
                    string name = def[1].Name;
                    if (def[2].Is("primary") || def[2].Is("unique"))
                    {
                        int colOpen = FindOp(def, 2, "(");
                        List<Token> cols = def.GetRange(colOpen, Close(def, colOpen) - colOpen + 1);
                        result.Add(IndexSql(name, def[2].Is("primary") ? (nonclustered ? "PK" : "PK*/ /*CL") : "UQ", table, cols));
                    }
                    continue;
                }
                List<string> indexes = new List<string>();
                ColumnDef(def, table, indexes);
                // SQLite adds a NOT NULL column only with a default: the database marks it not null afterwards.
                if (FindWord(def, 0, "default") < 0)
                {
                    int notAt = FindWord(def, 0, "not");
                    if (notAt > 0 && notAt + 1 < def.Count && def[notAt + 1].Is("null"))
                    {
                        def.RemoveRange(notAt, 2);
                        def.Add(Token.Word(NotNull));
                    }
                }
                result.Add(prefix + "add column " + Token.Join(def));
                result.AddRange(indexes);
            }
        }

        public static string FormatDate(DateTime value)
        {
            // Trailing zero digits are cut along with the point, so a whole second prints no
            // fraction, while SQL Server's datetime keeps only steps of 1/300 second.
            return value.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
        }
    }
}
