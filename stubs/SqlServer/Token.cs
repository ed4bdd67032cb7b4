// Stand-in for SQL Server: a TDS server over SQLite (see Program.cs).
using System;
using System.Collections.Generic;
using System.Text;

namespace SqlServerStandIn
{
    internal enum TokenKind
    {
        Word, Quoted, String, Number, Blob, Param, Var, Op, Comment
    }

    /// <summary>
    /// One T-SQL token (whitespace and comments are dropped).
    /// </summary>
    internal sealed class Token
    {
        public TokenKind Kind;
        public string Text;

        public Token(TokenKind kind, string text)
        {
            Kind = kind;
            Text = text;
        }

        public bool Is(string word)
        {
            return (Kind == TokenKind.Word || Kind == TokenKind.Op) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The identifier without its brackets.</summary>
        public string Name
        {
            get
            {
                if (Kind == TokenKind.Quoted)
                    return Text.Substring(1, Text.Length - 2).Replace("]]", "]");
                return Text;
            }
        }

        /// <summary>The value of a string literal.</summary>
        public string StringValue
        {
            get { return Text.Substring(1, Text.Length - 2).Replace("''", "'"); }
        }

        public override string ToString()
        {
            return Text;
        }

        public static Token Word(string text)
        {
            return new Token(TokenKind.Word, text);
        }

        public static Token Str(string value)
        {
            return new Token(TokenKind.String, "'" + value.Replace("'", "''") + "'");
        }

        public static List<Token> Parse(string sql)
        {
            return Parse(sql, false);
        }

        /// <summary>Tokens of sql; block comments are kept as tokens when keepComments is set.</summary>
        public static List<Token> Parse(string sql, bool keepComments)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            int n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                if (c == '-' && i + 1 < n && sql[i + 1] == '-')
                {
                    while (i < n && sql[i] != '\n')
                        i++;
                    continue;
                }
                if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    int from = i;
                    i = end < 0 ? n : end + 2;
                    if (keepComments)
                        tokens.Add(new Token(TokenKind.Comment, sql.Substring(from, i - from)));
                    continue;
                }
                int start = i;
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
                {
                    if (c != '\'')
                        start = ++i;
                    i++;
                    while (i < n)
                    {
                        if (sql[i] == '\'')
                        {
                            if (i + 1 < n && sql[i + 1] == '\'')
                                i += 2;
                            else
                                break;
                        }
                        else
                            i++;
                    }
                    i++;
                    tokens.Add(new Token(TokenKind.String, sql.Substring(start, Math.Min(i, n) - start)));
                    continue;
                }
                if (c == '[')
                {
                    i++;
                    while (i < n && !(sql[i] == ']' && !(i + 1 < n && sql[i + 1] == ']')))
                        i += sql[i] == ']' ? 2 : 1;
                    i++;
                    tokens.Add(new Token(TokenKind.Quoted, sql.Substring(start, Math.Min(i, n) - start)));
                    continue;
                }
                if (c == '"')
                {
                    // Double quotes always yield a bracketed identifier, unlike SQL Server, which
                    // reads them as a string literal when QUOTED_IDENTIFIER is OFF.
                    int end = sql.IndexOf('"', i + 1);
                    i = end < 0 ? n : end + 1;
                    string inner = sql.Substring(start + 1, i - start - 2);
                    tokens.Add(new Token(TokenKind.Quoted, "[" + inner.Replace("]", "]]") + "]"));
                    continue;
                }
                if (c == '0' && i + 1 < n && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
                {
                    i += 2;
                    while (i < n && Uri.IsHexDigit(sql[i]))
                        i++;
                    tokens.Add(new Token(TokenKind.Blob, "X'" + sql.Substring(start + 2, i - start - 2) + "'"));
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
                {
                    while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.'))
                        i++;
                    if (i < n && (sql[i] == 'e' || sql[i] == 'E'))
                    {
                        i++;
                        if (i < n && (sql[i] == '+' || sql[i] == '-'))
                            i++;
                        while (i < n && char.IsDigit(sql[i]))
                            i++;
                    }
                    tokens.Add(new Token(TokenKind.Number, sql.Substring(start, i - start)));
                    continue;
                }
                if (c == '@' || c == '#' || c == '_' || char.IsLetter(c))
                {
                    i++;
                    if (c == '@' && i < n && sql[i] == '@')
                        i++;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$'))
                        i++;
                    string word = sql.Substring(start, i - start);
                    TokenKind kind = word.StartsWith("@@") ? TokenKind.Var : word.StartsWith("@") ? TokenKind.Param : TokenKind.Word;
                    tokens.Add(new Token(kind, word));
                    continue;
                }
                string two = i + 1 < n ? sql.Substring(i, 2) : null;
                if (two == "<>" || two == ">=" || two == "<=" || two == "!=" || two == "||" || two == "!<" || two == "!>")
                {
                    tokens.Add(new Token(TokenKind.Op, two));
                    i += 2;
                    continue;
                }
                tokens.Add(new Token(TokenKind.Op, c.ToString()));
                i++;
            }
            return tokens;
        }

        public static string Join(IEnumerable<Token> tokens)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Token t in tokens)
            {
                if (sb.Length > 0)
                    sb.Append(' ');
                sb.Append(t.Text);
            }
            return sb.ToString();
        }
    }
}
