// Stand-in for SQL Server: a TDS server over SQLite (see Program.cs).
using System;
using System.Collections.Generic;

namespace SqlServerStandIn
{
    /// <summary>
    /// SQLite gives no declared type for expressions; this works out the SQL Server type of the select-list items
    /// the project writes (sum/min/max/avg/count of a column, isnull, cast, @@identity) from the query text.
    /// </summary>
    internal static class ResultTypes
    {
        private static readonly HashSet<string> mClauseEnds = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "where", "group", "order", "having", "limit", "union", "except", "intersect", "on", "left", "right", "inner",
            "outer", "join", "cross", "full"
        };

        /// <summary>One type name per result column (null where unknown); null when the select list can't be matched.</summary>
        public static string[] Find(string sql, int fieldCount, Func<string, string, string> columnType, out bool[] unnamed)
        {
            unnamed = null;
            List<Token> t = Token.Parse(sql);
            int select = -1;
            int depth = 0;
            for (int i = 0; i < t.Count && select < 0; i++)
            {
                if (t[i].Text == "(") depth++;
                else if (t[i].Text == ")") depth--;
                else if (depth == 0 && t[i].Is("select")) select = i;
            }
            if (select < 0)
                return null;
            int start = select + 1;
            if (start < t.Count && (t[start].Is("distinct") || t[start].Is("all")))
                start++;
            List<List<Token>> items = new List<List<Token>>();
            List<Token> cur = new List<Token>();
            int end = t.Count;
            depth = 0;
            for (int i = start; i < t.Count; i++)
            {
                if (t[i].Text == "(") depth++;
                else if (t[i].Text == ")") depth--;
                if (depth == 0 && (t[i].Is("from") || t[i].Is("limit") || t[i].Is("union")))
                {
                    end = i;
                    break;
                }
                if (depth == 0 && t[i].Text == ",")
                {
                    items.Add(cur);
                    cur = new List<Token>();
                    continue;
                }
                cur.Add(t[i]);
            }
            items.Add(cur);
            if (items.Count != fieldCount)
                return null;

            Dictionary<string, string> tables = Tables(t, end);

            string[] result = new string[fieldCount];
            unnamed = new bool[fieldCount];
            for (int c = 0; c < fieldCount; c++)
            {
                List<Token> e = items[c];
                int asAt = -1;
                for (int i = 1; i < e.Count; i++)
                    if (e[i].Is("as") && Outside(e, i))
                        asAt = i;
                if (asAt > 0)
                    e = e.GetRange(0, asAt);
                else if (e.Count > 1 && (e[e.Count - 1].Kind == TokenKind.Quoted || e[e.Count - 1].Kind == TokenKind.String || e[e.Count - 1].Kind == TokenKind.Word) && e[e.Count - 2].Text != ".")
                    e = e.GetRange(0, e.Count - 1);
                else
                    unnamed[c] = !(e.Count == 1 && (e[0].Kind == TokenKind.Quoted || e[0].Kind == TokenKind.Word)) && !(e.Count == 3 && e[1].Text == ".");
                if (e.Count == 1 && e[0].Text == "*")
                    return null;
                if (e.Count == 3 && e[2].Text == "*")
                    return null;
                result[c] = TypeOf(e, tables, columnType);
            }
            return result;
        }

        /// <summary>The tables of the first FROM clause from start on: alias (and name) -> table.</summary>
        public static Dictionary<string, string> Tables(List<Token> t, int start)
        {
            Dictionary<string, string> tables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int depth = 0;
            for (int i = start; i < t.Count; i++)
            {
                if (t[i].Text == "(") depth++;
                else if (t[i].Text == ")") depth--;
                if (depth != 0 || !(t[i].Is("from") || t[i].Is("join") || t[i].Text == ","))
                    continue;
                if (i + 1 >= t.Count || (t[i + 1].Kind != TokenKind.Quoted && t[i + 1].Kind != TokenKind.Word))
                    continue;
                string table = t[i + 1].Name;
                string alias = table;
                int a = i + 2;
                if (a < t.Count && t[a].Is("as"))
                    a++;
                if (a < t.Count && (t[a].Kind == TokenKind.Quoted || (t[a].Kind == TokenKind.Word && !mClauseEnds.Contains(t[a].Text))))
                    alias = t[a].Name;
                tables[alias] = table;
                tables[table] = table;
            }
            return tables;
        }

        private static bool Outside(List<Token> e, int at)
        {
            int depth = 0;
            for (int i = 0; i < at; i++)
            {
                if (e[i].Text == "(") depth++;
                else if (e[i].Text == ")") depth--;
            }
            return depth == 0;
        }

        private static string TypeOf(List<Token> e, Dictionary<string, string> tables, Func<string, string, string> columnType)
        {
            string reference = Reference(e, 0, e.Count, tables, columnType);
            if (reference != null)
                return reference;
            if (e.Count < 3 || e[0].Kind != TokenKind.Word || e[1].Text != "(" || SqlRewriter.Close(e, 1) != e.Count - 1)
                return null;
            string fn = e[0].Text.ToLowerInvariant();
            switch (fn)
            {
                case "count": return "int";
                case "count_big": return "bigint";
                case "last_insert_rowid": return "numeric(38, 0)";
                // LEN and CHARINDEX are always typed int here, unlike SQL Server, where both
                // return bigint for varchar(max) and nvarchar(max) arguments.
                case "len": case "charindex": case "datediff": case "datepart": return "int";
                // DATEADD is always typed datetime here, unlike SQL Server, where DATEADD returns
                // the type of the date it is given, so a date stays a date.
                case "getdate": case "dateadd": return "datetime";
                case "datename": return "nvarchar(30)";
                case "newid": return "uniqueidentifier";
                case "cast":
                    int asAt = e.FindLastIndex(x => x.Is("as"));
                    return asAt > 0 ? Token.Join(e.GetRange(asAt + 1, e.Count - asAt - 2)).Replace(" ( ", "(").Replace(" , ", ", ").Replace(" )", ")") : null;
            }
            int argEnd = e.Count - 1;
            for (int i = 2, depth = 0; i < e.Count - 1; i++)
            {
                if (e[i].Text == "(") depth++;
                else if (e[i].Text == ")") depth--;
                else if (depth == 0 && e[i].Text == ",")
                {
                    argEnd = i;
                    break;
                }
            }
            string arg = Reference(e, 2, argEnd, tables, columnType);
            if (arg == null)
                return null;
            string baseType = arg.Split('(')[0].Trim().ToLowerInvariant();
            switch (fn)
            {
                // The type of the first argument is used for coalesce too, unlike SQL Server,
                // where COALESCE takes the type of highest precedence among all its arguments.
                case "max": case "min": case "ifnull": case "coalesce": case "nullif":
                    return arg;
                case "sum": case "avg":
                    // A bit column is summed and averaged as int here, unlike SQL Server, which
                    // rejects SUM and AVG on a bit operand.
                    if (baseType == "int" || baseType == "smallint" || baseType == "tinyint" || baseType == "bit" || baseType == "integer") return "int";
                    if (baseType == "bigint") return "bigint";
                    if (baseType == "money" || baseType == "smallmoney") return "money";
                    if (baseType == "float" || baseType == "real") return "float";
                    if (baseType == "decimal" || baseType == "numeric")
                    {
                        Column col = Values.FromDeclared(string.Empty, arg);
                        return "decimal(38, " + (fn == "avg" ? Math.Max(col.Scale, 6) : col.Scale) + ")";
                    }
                    return null;
            }
            return null;
        }

        // [alias].[column] or [column] -> its declared type
        private static string Reference(List<Token> e, int from, int to, Dictionary<string, string> tables, Func<string, string, string> columnType)
        {
            int n = to - from;
            if (n == 1 && (e[from].Kind == TokenKind.Quoted || e[from].Kind == TokenKind.Word))
            {
                foreach (string table in new HashSet<string>(tables.Values, StringComparer.OrdinalIgnoreCase))
                {
                    string type = columnType(table, e[from].Name);
                    if (type != null)
                        return type;
                }
                return null;
            }
            string t;
            if (n == 3 && e[from + 1].Text == "." && tables.TryGetValue(e[from].Name, out t))
                return columnType(t, e[from + 2].Name);
            return null;
        }
    }
}
