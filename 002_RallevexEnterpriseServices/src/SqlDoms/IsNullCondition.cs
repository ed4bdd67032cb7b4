using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    [Serializable]
    internal sealed class IsNullCondition : NotableCondition
    {
        public IsNullCondition(ISqlDom expression, bool not) : base(not, expression)
        {
        }

        /// <summary>
        /// This emits "expr IS NULL", or "expr IS NOT NULL".
        /// </summary>
        public override BuildStates Build(BuildContext context)
        {
            Expression.Build(context);
            context.Append(Not ? " IS NOT NULL" : " IS NULL");
            return BuildStates.None;
        }
    }
}
