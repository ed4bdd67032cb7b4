/*
 * Writes a LIKE test as SQL text, using the Not flag from the base class to choose the NOT LIKE
 * form.
 */
using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    [Serializable]
    internal sealed class LikeCondition : NotableCondition
    {
        private readonly ISqlDom mPattern;

        public LikeCondition(ISqlDom expression, ISqlDom pattern, bool not) : base(not, expression)
        {
            mPattern = pattern;
        }

        /// <summary>
        /// This emits "expr LIKE pattern", or "expr NOT LIKE pattern".
        /// </summary>
        public override BuildStates Build(BuildContext context)
        {
            Expression.Build(context);
            // Spaces on both sides of the keyword separate the expression and the pattern, which
            // are written without padding.
            context.Append(Not ? " NOT LIKE " : " LIKE ");
            mPattern.Build(context);
            return BuildStates.None;
        }
    }
}
