namespace Rallevex.EnterpriseServices.SqlDoms
{
    internal static class SqlDomUtil
    {
        /// <summary>
        /// Builds a dom inside another one and puts it in parentheses when it is a group, or when
        /// it binds more loosely (higher priority) than the dom around it.
        /// </summary>
        public static BuildStates BuildInnerSqlDom(BuildContext context, ISqlDom dom, int parentPriority)
        {
            int position = context.mSB.Length;
            BuildStates states = dom.Build(context);
            if (NoContent(states))
                return states;

            WithPriority withPriority = dom as WithPriority;
            if ((states & BuildStates.Group) != 0 ||
                (withPriority != null && withPriority.Priority > parentPriority))
            {
                context.mSB.Insert(position, "(");
                context.Append(")");
                return BuildStates.None;
            }
            return states;
        }

        public static BuildStates BuildInnerSqlDom(BuildContext context, ISqlDom dom)
        {
            return BuildInnerSqlDom(context, dom, 100);
        }

        /// <summary>
        /// Builds "expr IN (items)", or "expr NOT IN (items)", for the IN conditions.
        /// </summary>
        public static void BuildIn(BuildContext context, NotableCondition condition, ISqlDom items)
        {
            condition.Expression.Build(context);
            context.Append(condition.Not ? " NOT IN (" : " IN (");
            items.Build(context);
            context.Append(")");
        }

        public static bool HasContent(BuildStates states)
        {
            return (states & BuildStates.NoContent) == 0;
        }

        public static bool NoContent(BuildStates states)
        {
            return (states & BuildStates.NoContent) != 0;
        }
    }
}
