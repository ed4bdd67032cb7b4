using System;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    /// <summary>
    /// Registry of the table sources joined into one SELECT: the root alias, the explicit joins of
    /// the FROM part and the joins added for reference fields. It writes the table sources into the
    /// FromDom it was given and answers the table alias of a JoinAlias.
    /// </summary>
    public sealed class JoinManager
    {
        /// <summary>
        /// Knows no source: with JoinAlias.Empty it gives bare column names.
        /// </summary>
        public static readonly JoinManager Empty = new JoinManager();

        private sealed class Entry
        {
            public JoinAlias Alias;
            public Entry Referer;
            public DmoInfo DmoInfo;
            public string TableAlias;
        }

        private readonly FromDom mFrom;
        private readonly List<Entry> mEntries = new List<Entry>();
        private JoinManager mOuterJoinMan;

        private JoinManager()
        {
        }

        /// <summary>
        /// aliasRoot: give the root table an alias even when its JoinAlias has no name.
        /// </summary>
        public JoinManager(FromDom from, JoinAlias rootAlias, bool aliasRoot)
        {
            PCheck.IsNotNullA(from, "from");
            PCheck.IsNotNullA(rootAlias, "rootAlias");

            mFrom = from;
            Entry root = NewEntry(rootAlias, null, aliasRoot);
            mFrom.Add(new TableTableSource(root.DmoInfo.MappedDBObject, root.TableAlias));
        }

        public JoinManager OuterJoinMan
        {
            get { return mOuterJoinMan; }
            set { mOuterJoinMan = value; }
        }

        public bool IsJoined(JoinAlias alias)
        {
            return Find(alias, JoinAlias.Empty) != null;
        }

        /// <summary>
        /// Whether refAlias is already joined from selfAlias.
        /// </summary>
        public bool IsJointTo(JoinAlias refAlias, JoinAlias selfAlias)
        {
            Entry referer = Find(selfAlias, JoinAlias.Empty);
            return mEntries.Exists(x => x.Referer == referer && x.Alias.Equals(refAlias));
        }

        public JoinTableSource AddJoin(JoinType type, JoinAlias alias)
        {
            return DoAddJoin(type, NewEntry(alias, null, true));
        }

        /// <summary>
        /// Joins refAlias to the query from selfAlias, as a reference field does.
        /// </summary>
        public JoinTableSource AddJoin(JoinType type, JoinAlias refAlias, JoinAlias selfAlias)
        {
            return DoAddJoin(type, NewEntry(refAlias, Find(selfAlias, JoinAlias.Empty), true));
        }

        /// <summary>
        /// The Dmo class behind alias: the root for Empty, a source by name or class, else the outer
        /// query's.
        /// </summary>
        internal DmoInfo FindDmoInfo(JoinAlias alias)
        {
            Entry entry = Find(alias, JoinAlias.Empty);
            if (entry != null)
                return entry.DmoInfo;
            return mOuterJoinMan == null ? null : mOuterJoinMan.FindDmoInfo(alias);
        }

        /// <summary>
        /// The table alias to qualify a column of alias with; aliasPointTo is the source a
        /// reference-field alias was joined from. Null writes the column unqualified.
        /// </summary>
        internal string GetTableAlias(JoinAlias alias, JoinAlias aliasPointTo)
        {
            Entry entry = Find(alias, aliasPointTo);
            if (entry != null)
                return entry.TableAlias;
            return mOuterJoinMan == null ? null : mOuterJoinMan.GetTableAlias(alias, aliasPointTo);
        }

        private JoinTableSource DoAddJoin(JoinType type, Entry entry)
        {
            // Left-deep: the sources so far become the left side of the new join.
            JoinTableSource join = new JoinTableSource(mFrom[0],
                                                       new TableTableSource(entry.DmoInfo.MappedDBObject, entry.TableAlias),
                                                       null, type);
            mFrom[0] = join;
            return join;
        }

        private Entry NewEntry(JoinAlias alias, Entry referer, bool withTableAlias)
        {
            DmoInfo dmoInfo = alias.DmoSource;
            PCheck.IsNotNull(dmoInfo, "JoinAlias {0} has no Dmo class", alias.Alias);

            Entry entry = new Entry();
            entry.Alias = alias;
            entry.Referer = referer;
            entry.DmoInfo = dmoInfo;
            entry.TableAlias = alias.Alias ?? (withTableAlias ? "_t" + mEntries.Count : null);
            mEntries.Add(entry);
            return entry;
        }

        private Entry Find(JoinAlias alias, JoinAlias aliasPointTo)
        {
            if (mEntries.Count == 0)
                return null;

            if (alias.Joins.Length != 0)
            {
                Entry referer = Find(aliasPointTo, JoinAlias.Empty);
                return mEntries.Find(x => x.Referer == referer && x.Alias.Equals(alias))
                       ?? mEntries.Find(x => x.Alias.Equals(alias));
            }

            if (alias.Alias != null)
                return mEntries.Find(x => x.Alias.Alias == alias.Alias);

            if (alias.DmoSource == null)
                return mEntries[0];

            return mEntries.Find(x => x.Alias.Equals(alias))
                   ?? mEntries.Find(x => x.Referer == null && x.DmoInfo == alias.DmoSource);
        }
    }
}
