using System;
using System.Linq;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    /// <summary>
    /// Names one table source of a query: a name, a Dmo class, or both. Empty stands for the root
    /// source; a name alone is resolved through the JoinManager; an alias with join conditions is
    /// the implicit join of a reference field.
    /// </summary>
    [Serializable]
    public sealed class JoinAlias
    {
        // NoJoins comes first: static fields are set in text order, and Empty uses it.
        private static readonly JoinCondition[] NoJoins = new JoinCondition[0];

        public static readonly JoinAlias Empty = new JoinAlias((string)null);

        private readonly string mAlias;
        private readonly ITypeDesc mDmoClass;
        private readonly JoinCondition[] mJoins;
        [NonSerialized]
        private DmoInfo mDmoSource;

        public JoinAlias(string alias)
            : this(alias, (ITypeDesc)null)
        {
        }

        public JoinAlias(Type dmoClass)
            : this(null, dmoClass)
        {
        }

        public JoinAlias(ITypeDesc dmoClass)
            : this(null, dmoClass)
        {
        }

        public JoinAlias(DmoInfo dmoInfo)
            : this(dmoInfo, NoJoins)
        {
        }

        public JoinAlias(string alias, Type dmoClass)
            : this(alias, dmoClass == null ? null : TypeDesc.Get(dmoClass))
        {
        }

        private JoinAlias(string alias, ITypeDesc dmoClass)
        {
            mAlias = alias;
            mDmoClass = dmoClass;
            mJoins = NoJoins;
        }

        public JoinAlias(DmoInfo refInfo, JoinCondition[] joins)
        {
            mDmoSource = refInfo;
            mDmoClass = refInfo.DmoClass;
            mJoins = joins ?? NoJoins;
        }

        /// <summary>
        /// A null name gives Empty.
        /// </summary>
        public static JoinAlias Create(string alias)
        {
            return alias == null ? Empty : new JoinAlias(alias);
        }

        public string Alias
        {
            get { return mAlias; }
        }

        /// <summary>
        /// Null for Empty and for an alias given by name only.
        /// </summary>
        public DmoInfo DmoSource
        {
            get
            {
                if (mDmoSource == null && mDmoClass != null)
                    mDmoSource = DmoInfo.Get(mDmoClass);
                return mDmoSource;
            }
        }

        public JoinCondition[] Joins
        {
            get { return mJoins; }
        }

        /// <summary>
        /// The Dmo class of this alias, or of the source it names in the join manager (the root for
        /// Empty, the outer query's sources for names this query lacks).
        /// </summary>
        public DmoInfo GetDmoInfo(JoinManager joinMan)
        {
            return DmoSource ?? joinMan.FindDmoInfo(this);
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitAlias(this);
        }

        public override bool Equals(object obj)
        {
            JoinAlias other = obj as JoinAlias;
            if (other == null)
                return false;
            return mAlias == other.mAlias && mDmoClass == other.mDmoClass && mJoins.SequenceEqual(other.mJoins);
        }

        public override int GetHashCode()
        {
            int hash = mAlias == null ? 0 : mAlias.GetHashCode();
            if (mDmoClass != null)
                hash += mDmoClass.GetHashCode();
            foreach (JoinCondition join in mJoins)
                hash += join.GetHashCode();
            return hash;
        }
    }
}
