/*
 * One link of a UNION chain: the select to combine and how to combine it, with UnionType.Default
 * unless it is set.
 */
using System;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    /// <summary>
    /// The next select of a UNION chain; without a Select the chain ends here.
    /// </summary>
    [Serializable]
    public sealed class DQUnionItem : IDQueryDom
    {
        private DQueryDom mSelect;
        private UnionType mType = UnionType.Default;

        public DQueryDom Select
        {
            get { return mSelect; }
            set { mSelect = value; }
        }

        public UnionType Type
        {
            get { return mType; }
            set { mType = value; }
        }

        public DQUnionItem Clone()
        {
            // A null Select stays null in the copy, so the copied chain ends at the same place;
            // otherwise the copy gets the select's own Clone.
            return new DQUnionItem
                       {
                           Select = mSelect == null ? null : (DQueryDom)mSelect.Clone(),
                           Type = mType
                       };
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitUnionItem(this);
        }
    }
}
