/*
 * A SQL function call that writes its Name as given and then its Arguments collection inside
 * parentheses; for example, the name SUM with one argument x renders SUM(x).
 */
using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    [Serializable]
    internal sealed class FunctionDom : ISqlDom
    {
        private string mName;
        private readonly SqlDomCollection<ISqlDom> mArguments = new SqlDomCollection<ISqlDom>(", ", 100);

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        public SqlDomCollection<ISqlDom> Arguments
        {
            get { return mArguments; }
        }

        public BuildStates Build(BuildContext context)
        {
            // Name goes through plain Append, whereas ColumnRef writes its names with
            // AppendDBObject.
            context.Append(Name);
            context.Append("(");
            Arguments.Build(context);
            context.Append(")");
            return BuildStates.None;
        }
    }
}
