using System;
using System.Collections.Generic;
using Rallevex.Utils;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    /// <summary>
    /// The table aliases of one statement for DQuerySqlVisitor: the sources of its FROM part,
    /// aliases with join conditions (written as implicit left joins) and the joins of reference
    /// fields. Filled by DQuerySqlJoinVisitor before the SQL is written; names it does not know are
    /// looked up in the manager of the enclosing statement.
    /// </summary>
    internal sealed class JoinManager2
    {
        private readonly JoinManager2 mOuter;
        private readonly List<JoinAlias> mSources = new List<JoinAlias>();
        private readonly Dictionary<JoinAlias, string> mDbAliases = new Dictionary<JoinAlias, string>();
        private readonly Dictionary<string, DmoInfo> mDbAliasInfos = new Dictionary<string, DmoInfo>();
        private readonly Dictionary<JoinAlias, string> mHopDbAliases = new Dictionary<JoinAlias, string>();
        private int mNextNo;

        /// <summary>
        /// The sources, root first, then the aliases with join conditions.
        /// </summary>
        internal readonly List<JoinAlias> mJoinAlias = new List<JoinAlias>();

        /// <summary>
        /// (referer, joined alias) of each reference-field join -> (their database aliases), in the
        /// order they were added.
        /// </summary>
        internal readonly Dictionary<Tuple<JoinAlias, JoinAlias>, Tuple<string, string>> mJoin2Alias =
            new Dictionary<Tuple<JoinAlias, JoinAlias>, Tuple<string, string>>();

        public JoinManager2(JoinManager2 outer)
        {
            mOuter = outer;
            // Generated names go on from the enclosing statement's, so a subquery never hides them.
            mNextNo = outer == null ? 0 : outer.mNextNo;
        }

        /// <summary>
        /// The database alias of alias; null means the table is written unaliased and its columns
        /// unqualified.
        /// </summary>
        public string this[JoinAlias alias]
        {
            get
            {
                JoinAlias registered = Find(alias);
                if (registered != null)
                    return mDbAliases[registered];
                if (mOuter != null)
                    return mOuter[alias];
                throw new RallevexLibException("DQuery: unknown alias '{0}'", alias.Alias);
            }
        }

        internal int SourceCount
        {
            get { return mSources.Count; }
        }

        internal void AddSource(JoinAlias alias)
        {
            if (!mJoinAlias.Contains(alias))
            {
                mSources.Add(alias);
                mJoinAlias.Add(alias);
            }
        }

        internal void AddImplictAlias(JoinAlias alias)
        {
            if (!mJoinAlias.Contains(alias))
                mJoinAlias.Add(alias);
        }

        /// <summary>
        /// Names every alias. The root keeps no name unless aliasRoot; the others are named after
        /// their JoinAlias or get a generated name.
        /// </summary>
        internal void NameAliases(bool aliasRoot)
        {
            foreach (JoinAlias alias in mJoinAlias)
            {
                string name = alias.Alias;
                if (name == null && (aliasRoot || alias != mSources[0]))
                    name = NewDbAlias();
                mDbAliases[alias] = name;
                if (name != null)
                    mDbAliasInfos[name] = alias.DmoSource;
            }
        }

        /// <summary>
        /// The Dmo class of a source of this or an enclosing statement.
        /// </summary>
        internal DmoInfo FindDmoInfo(JoinAlias alias)
        {
            JoinAlias registered = Find(alias);
            if (registered != null)
                return registered.DmoSource;
            if (mOuter != null)
                return mOuter.FindDmoInfo(alias);
            throw new RallevexLibException("DQuery: unknown alias '{0}'", alias.Alias);
        }

        /// <summary>
        /// The alias of a source whose Dmo class is leftDmoClass: the left side of an implicit join.
        /// </summary>
        public JoinAlias FindImplictAlias(Type leftDmoClass)
        {
            JoinAlias alias = mSources.Find(x => x.DmoSource.DmoClass.NeedDotNetType() == leftDmoClass);
            if (alias == null && mOuter != null)
                return mOuter.FindImplictAlias(leftDmoClass);
            return alias;
        }

        /// <summary>
        /// The Dmo class behind a database alias; null stands for the unaliased root.
        /// </summary>
        public DmoInfo FindByAlias(string dbAlias)
        {
            if (dbAlias == null)
                return mSources[0].DmoSource;
            DmoInfo info;
            if (mDbAliasInfos.TryGetValue(dbAlias, out info))
                return info;
            PCheck.IsNotNull(mOuter, "DQuery: unknown table alias '{0}'", dbAlias);
            return mOuter.FindByAlias(dbAlias);
        }

        /// <summary>
        /// The registered alias that alias names (Empty names the root), or alias itself when it
        /// names none.
        /// </summary>
        public JoinAlias Normalize(JoinAlias alias)
        {
            JoinAlias registered = Find(alias);
            if (registered != null)
                return registered;
            return mOuter != null ? mOuter.Normalize(alias) : alias;
        }

        /// <summary>
        /// The database aliases of referer and of target, target being joined from referer by a
        /// reference field; the join is added the first time.
        /// </summary>
        public Tuple<string, string> GetDbAlias2(JoinAlias referer, JoinAlias target)
        {
            Tuple<JoinAlias, JoinAlias> key = Tuple.Create(referer, target);
            Tuple<string, string> dbAliases;
            if (!mJoin2Alias.TryGetValue(key, out dbAliases))
            {
                dbAliases = Tuple.Create(GetRefererDbAlias(referer), NewDbAlias());
                mJoin2Alias.Add(key, dbAliases);
                mDbAliasInfos[dbAliases.Item2] = target.DmoSource;
            }
            // A chain of reference fields goes on from the alias joined last.
            mHopDbAliases[target] = dbAliases.Item2;
            return dbAliases;
        }

        private string GetRefererDbAlias(JoinAlias referer)
        {
            string dbAlias;
            if (Find(referer) == null && mHopDbAliases.TryGetValue(referer, out dbAlias))
                return dbAlias;
            return this[referer];
        }

        private string NewDbAlias()
        {
            return "_t" + mNextNo++;
        }

        private JoinAlias Find(JoinAlias alias)
        {
            if (alias.Joins.Length != 0)
                return mJoinAlias.Find(x => x.Equals(alias));
            if (alias.Alias != null)
                return mSources.Find(x => x.Alias == alias.Alias);
            if (alias.DmoSource == null)
                return mSources.Count == 0 ? null : mSources[0];
            return mSources.Find(x => x.Equals(alias)) ?? mSources.Find(x => x.DmoSource == alias.DmoSource);
        }
    }
}
