// Stand-in for SQL Server: a TDS server over SQLite (see Program.cs).
using System;
using System.Collections.Generic;

namespace SqlServerStandIn
{
    /// <summary>
    /// Tells whether the operand before or after a "+" of a statement is a string (SQL Server concatenates then).
    /// </summary>
    internal sealed class Operands
    {
        /// <summary>
        /// Decides whether a token begins or ends a string operand, judging by literals, bound
        /// parameter values, cast targets, a few function names and declared column types.
        /// </summary>
        private readonly List<Token> mTokens;
        private readonly IDictionary<string, object> mParameters;
        private readonly Func<string, string, string> mColumnType;
        private Dictionary<string, string> mTables;

        public Operands(List<Token> tokens, IDictionary<string, object> parameters, Func<string, string, string> columnType)
        {
            mTokens = tokens;
            mParameters = parameters;
            mColumnType = columnType;
        }

        public bool IsStringEnd(int i)
        {
            Token t = mTokens[i];
            if (t.Kind == TokenKind.String)
                return true;
            if (t.Kind == TokenKind.Param)
                return IsStringParam(t);
            if (t.Kind == TokenKind.Quoted || t.Kind == TokenKind.Word)
                return i >= 2 && mTokens[i - 1].Text == "." ? IsStringColumn(mTokens[i - 2].Name, t.Name) : IsStringColumn(null, t.Name);
            if (t.Kind == TokenKind.Op && t.Text == ")")
            {
                int depth = 0;
                for (int j = i; j >= 0; j--)
                {
                    if (mTokens[j].Text == ")" && mTokens[j].Kind == TokenKind.Op)
                        depth++;
                    else if (mTokens[j].Text == "(" && mTokens[j].Kind == TokenKind.Op && --depth == 0)
                        return j > 0 && IsStringStart(j - 1);
                }
            }
            return false;
        }

        public bool IsStringStart(int i)
        {
            Token t = mTokens[i];
            if (t.Kind == TokenKind.String)
                return true;
            if (t.Kind == TokenKind.Param)
                return IsStringParam(t);
            bool call = i + 1 < mTokens.Count && mTokens[i + 1].Text == "(";
            if (t.Is("cast") && call)
            {
                int close = SqlRewriter.Close(mTokens, i + 1);
                for (int j = close - 1; j > i; j--)
                {
                    if (mTokens[j].Is("as"))
                    {
                        string type = mTokens[j + 1].Name.ToLowerInvariant();
                        return type.EndsWith("char") || type.EndsWith("text");
                    }
                }
            }
            string fn = t.Text.ToLowerInvariant();
            // Only these functions count as giving a string here, whereas SQL Server types every
            // function, so left, right or convert to varchar also yield strings there.
            if (t.Kind == TokenKind.Word && call)
                return fn == "datename" || fn == "ltrim" || fn == "rtrim" || fn == "upper" || fn == "lower" || fn == "substr" || fn == "replace";
            if (t.Kind == TokenKind.Quoted || t.Kind == TokenKind.Word)
                return i + 2 < mTokens.Count && mTokens[i + 1].Text == "." ? IsStringColumn(t.Name, mTokens[i + 2].Name) : IsStringColumn(null, t.Name);
            return false;
        }

        private bool IsStringParam(Token t)
        {
            object value;
            return mParameters != null && mParameters.TryGetValue(t.Text, out value) && value is string;
        }

        // A column of a table of the statement's FROM clause, declared as a char type.
        private bool IsStringColumn(string qualifier, string column)
        {
            if (mColumnType == null)
                return false;
            if (mTables == null)
            {
                int from = mTokens.FindIndex(x => x.Is("from"));
                mTables = from < 0 ? new Dictionary<string, string>() : ResultTypes.Tables(mTokens, from);
            }
            List<string> tables = new List<string>();
            string table;
            if (qualifier == null)
                tables.AddRange(new HashSet<string>(mTables.Values, StringComparer.OrdinalIgnoreCase));
            else if (mTables.TryGetValue(qualifier, out table))
                tables.Add(table);
            foreach (string candidate in tables)
            {
                string type = mColumnType(candidate, column);
                if (type != null)
                {
                    type = type.Split('(')[0].Trim().ToLowerInvariant();
                    return type.EndsWith("char") || type.EndsWith("text") || type == "sysname";
                }
            }
            return false;
        }
    }
}
