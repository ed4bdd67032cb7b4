/*
 * Describes an INSERT into the table of one Dmo class as that class's DmoInfo plus a list of
 * column assignments, which callers fill through Columns.
 */
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    /// <summary>
    /// An INSERT of one row into a Dmo class's table.
    /// </summary>
    public sealed class DQInsertDom : IDQStatement
    {
        private readonly DmoInfo mDmoInfo;
        private readonly IList<DQUpdateColumn> mColumns = new List<DQUpdateColumn>();

        public DQInsertDom(DmoInfo dmoInfo)
        {
            mDmoInfo = dmoInfo;
        }

        public DmoInfo DmoInfo
        {
            get { return mDmoInfo; }
        }

        public IList<DQUpdateColumn> Columns
        {
            get { return mColumns; }
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitInsert(this);
        }

        /// <summary>
        /// Nothing is bound here; DQuerySqlJoinVisitor still calls this first, then registers
        /// DmoInfo as the only source and walks Columns.
        /// </summary>
        public void BuildJoin()
        {
        }
    }
}
