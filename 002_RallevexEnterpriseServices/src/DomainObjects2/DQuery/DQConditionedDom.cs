/*
 * Wraps a condition group as the WHERE or HAVING part of a statement. Clone copies it through the
 * base copy constructor, and Build writes the group into the Conditions of a ConditionBasedDom.
 */
using System;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    /// <summary>
    /// The WHERE or HAVING part of a statement: a condition group, And by default.
    /// </summary>
    [Serializable]
    public sealed class DQConditionedDom : DQGroupCondition, ICloneable
    {
        public DQConditionedDom()
        {
        }

        public DQConditionedDom(SqlConditionGroupOperator @operator, IList<IDQExpression> conditions)
            : base(@operator, conditions)
        {
        }

        /// <summary>
        /// Private, so copies are made only through Clone.
        /// </summary>
        private DQConditionedDom(DQConditionedDom from)
            : base(from)
        {
        }

        public object Clone()
        {
            return new DQConditionedDom(this);
        }

        internal void Build(JoinManager joinMan, ConditionBasedDom dom)
        {
            // The group's conditions go into the target DOM's own condition list rather than a new
            // one.
            Build(joinMan, dom.Conditions);
        }
    }
}
