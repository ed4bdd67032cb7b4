/*
 * Holds a fixed SQL fragment and appends it unchanged when built; a null or empty fragment appends
 * nothing and reports NoContent.
 */
using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// A piece of SQL text written as it is.
    /// </summary>
    [Serializable]
    internal sealed class SnippetSqlDom : ISqlDom
    {
        private readonly string mSnippet;

        public SnippetSqlDom(string snippet)
        {
            mSnippet = snippet;
        }

        public BuildStates Build(BuildContext context)
        {
            // Callers such as BuildInnerSqlDom see NoContent and add no parentheses around an
            // empty snippet.
            if (string.IsNullOrEmpty(mSnippet))
                return BuildStates.NoContent;
            context.Append(mSnippet);
            return BuildStates.None;
        }
    }
}
