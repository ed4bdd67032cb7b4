/*
 * Base for WHERE and HAVING style clauses: it writes a keyword prefix followed by a group of
 * conditions, and takes the prefix out again when the group produces nothing.
 */
using System;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// Where\Having子句的公共基类
    /// <para>Where,Having子句是类似的</para>
    /// </summary>
    [Serializable]
    public class ConditionBasedDom  : ISqlDom
    {
        private readonly string mPrefix;
        private readonly SqlConditionGroup mGroup = new SqlConditionGroup();

        #region Constructors & Destructor

        internal ConditionBasedDom(string prefix)
        {
            mPrefix = prefix;
        }

        #endregion

        #region Methods

        public BuildStates Build(BuildContext context)
        {
            int oldLen = context.mSB.Length;
            context.Append(mPrefix);
            if (Conditions.Build(context) == BuildStates.NoContent)
            {
                // Removes exactly the prefix written above, starting at the saved length, so an
                // empty condition group leaves no dangling keyword; for example, 'HAVING ' is 7
                // characters removed.
                context.mSB.Remove(oldLen, mPrefix.Length);
                return BuildStates.NoContent;
            }
            return BuildStates.None;
        }

        #endregion

        #region Properties
        public SqlConditionGroup Conditions
        {
            get { return mGroup; }
        }

        #endregion
    }
}
