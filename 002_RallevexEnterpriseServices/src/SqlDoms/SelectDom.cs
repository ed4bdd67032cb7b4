using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// SELECT statement:
    /// [WITH ...] SELECT [DISTINCT] [range] columns FROM ... WHERE ... GROUP BY ... HAVING ... ORDER BY ...
    /// </summary>
    [Serializable]
    public class SelectDom : ISqlDom, ISupportQueryTableDom
    {
        private readonly SelectColumnCollection mColumns = new SelectColumnCollection();
        private readonly FromDom mFrom = new FromDom();
        private readonly WhereDom mWhere = new WhereDom();
        private readonly GroupByDom mGroupBy = new GroupByDom();
        private readonly HavingDom mHaving = new HavingDom();
        private readonly OrderByDom mOrderBy = new OrderByDom();
        private SelectRange mRange = SelectRange.All;
        private bool mDistinct;
        private QueryTableDom mQueryTableDom;

        public SelectColumnCollection Columns
        {
            get { return mColumns; }
        }

        public FromDom From
        {
            get { return mFrom; }
        }

        public WhereDom Where
        {
            get { return mWhere; }
        }

        public GroupByDom GroupBy
        {
            get { return mGroupBy; }
        }

        public HavingDom Having
        {
            get { return mHaving; }
        }

        public OrderByDom OrderBy
        {
            get { return mOrderBy; }
        }

        /// <summary>
        /// The rows to select; the provider writes it (TOP n for SQL Server) unless it is All.
        /// </summary>
        public SelectRange Range
        {
            get { return mRange; }
            set { mRange = value; }
        }

        public bool Distinct
        {
            get { return mDistinct; }
            set { mDistinct = value; }
        }

        public QueryTableDom QueryTableDom
        {
            get { return mQueryTableDom; }
            set { mQueryTableDom = value; }
        }

        /// <summary>
        /// Returns Group, so a SELECT built inside another dom is put in parentheses.
        /// </summary>
        public BuildStates Build(BuildContext context)
        {
            if (mQueryTableDom != null)
                mQueryTableDom.Build(context);

            // The collection begins with the SELECT keyword: the provider inserts the range at
            // index 1, right after it.
            SqlDomCollection<ISqlDom> parts = new SqlDomCollection<ISqlDom>(" ");
            parts.Add(new SnippetSqlDom(mDistinct ? "SELECT DISTINCT" : "SELECT"));
            if (mColumns.Count == 0)
                parts.Add(new SnippetSqlDom("*"));
            else
                parts.Add(mColumns);
            if (mFrom.Count > 0)
                parts.Add(mFrom);
            parts.Add(mWhere);
            parts.Add(mGroupBy);
            parts.Add(mHaving);
            parts.Add(mOrderBy);
            if (mRange != SelectRange.All)
                context.Provider.InsertRangeDom(parts, mRange);

            parts.Build(context);
            return BuildStates.Group;
        }
    }
}
