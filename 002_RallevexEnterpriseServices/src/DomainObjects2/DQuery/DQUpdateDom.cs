/*
 * Builds an UPDATE of one Dmo class's table. The FROM part is fixed at construction to that class.
 * Callers fill Columns and the And-group Where, and Build then hands the whole statement to
 * DQuerySqlVisitor.
 */
using System;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    /// <summary>
    /// An UPDATE of one Dmo class's table.
    /// </summary>
    [Serializable]
    public sealed class DQUpdateDom : IDQStatement
    {
        private readonly DQFromDom mFrom;
        private readonly DQConditionedDom mWhere = new DQConditionedDom();
        private readonly IList<DQUpdateColumn> mColumns = new List<DQUpdateColumn>();

        public DQUpdateDom(Type dmoType)
        {
            // From is created once here and has no setter, so the target table can't change after
            // construction.
            mFrom = new DQFromDom(new DQDmoSource(new JoinAlias(dmoType)));
        }

        public DQFromDom From
        {
            get { return mFrom; }
        }

        public DQConditionedDom Where
        {
            get { return mWhere; }
        }

        public IList<DQUpdateColumn> Columns
        {
            get { return mColumns; }
        }

        public SqlExecutor Build()
        {
            return DQuerySqlVisitor.Build(this);
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitUpdate(this);
        }

        /// <summary>
        /// Nothing reads the expression types of an update, as with DQDeleteDom.
        /// </summary>
        public void BuildJoin()
        {
        }
    }
}
