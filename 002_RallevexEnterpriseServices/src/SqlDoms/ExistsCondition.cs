/*
 * Wraps a subquery node as an EXISTS predicate, writing EXISTS ( then the subquery then ). It
 * reports None whatever the subquery returned, so an empty subquery still yields EXISTS ().
 */
using System;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// EXISTS谓词
    /// </summary>
    [Serializable]
    internal sealed class ExistsCondition: ISqlDom
    {
        private readonly ISqlDom mSubQuery;

        public ExistsCondition(ISqlDom query)
        {
            mSubQuery = query;
        }

        public ISqlDom SubQuery
        {
            get { return mSubQuery; }
        }

        #region ISqlDom Members
        public BuildStates Build(BuildContext context)
        {
            context.Append("EXISTS (");
            SubQuery.Build(context);
            context.Append(")");
            return BuildStates.None;
        }
        #endregion 
    }
}
