// Stand-in for SQL Server: a TDS server over SQLite (see Program.cs).
using System.Collections.Generic;

namespace SqlServerStandIn
{
    /// <summary>
    /// One T-SQL statement of a batch; an IF statement holds its condition and the statement it guards.
    /// </summary>
    internal sealed class Statement
    {
        public List<Token> Tokens = new List<Token>();
        public List<Token> IfCondition;
        public Statement Body;

        public string Keyword
        {
            get { return Tokens.Count == 0 ? string.Empty : Tokens[0].Text.ToLowerInvariant(); }
        }

        public bool Is(int index, string word)
        {
            return index < Tokens.Count && Tokens[index].Is(word);
        }
    }
}
