/*
 * Builds the SQL COUNT aggregate over one argument fragment, with DISTINCT when requested.
 */
using System.Linq;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    internal sealed class CountFunction : ISqlDom
    {
        private readonly bool mDistinct;
        private readonly ISqlDom mArgument;

        public CountFunction(ISqlDom argument, bool distinct)
        {
            mArgument = argument;
            mDistinct = distinct;
        }

        public bool Distinct
        {
            get { return mDistinct; }
        }

        public ISqlDom Argument
        {
            get { return mArgument; }
        }

        public BuildStates Build(BuildContext context)
        {
            // Example: a distinct count over a column argument c builds "COUNT(DISTINCT c)";
            // without distinct it builds "COUNT(c)".
            context.Append("COUNT(");

            if (Distinct)
            {
                context.Append("DISTINCT ");
            }

            // The argument writes itself into the same context, between the parentheses.
            Argument.Build(context);
            context.Append(")");
            return BuildStates.None;
        }
    }
}
