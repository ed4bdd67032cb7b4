/*
 * Holds a dynamic query as an object model of select columns, sources, where, having, group by,
 * order by, row range, a chain of union members and registered query tables (CTE items), and turns
 * it into SQL. Both build paths first resolve joins through a JoinManager across from, columns,
 * where, having and order by, then emit the parts. Build returns a SqlDom tree, and NewBuild hands
 * the statement to DQuerySqlVisitor, which is allowed for SqlClient only. AsCount rewrites a clone
 * into a row-count query, and Parse reads either DQL text or an XML XDQuery.
 */
using System;
using System.IO;
using Rallevex.EnterpriseServices.DataForm;
using Rallevex.EnterpriseServices.DomainObjects2.Dql;
using Rallevex.EnterpriseServices.DomainObjects2.XDQueries;
using Rallevex.EnterpriseServices.SqlDoms;
using System.Collections.Generic;
using System.Linq;
using Rallevex.Utils;
using Rallevex.Utils.Collections;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    /// <summary>
    /// A select column pairs a required expression with an optional name and an optional explicit
    /// prompt. When no explicit prompt is set, the prompt falls back to the prompt of the field
    /// behind the expression.
    /// </summary>
    [Serializable]
    internal sealed class DQSelectColumnImpl : IDQSelectColumn
    {
        private readonly IDQExpression mExpression;
        private readonly string mName;
        /// <summary>
        /// Internal so that DQueryDom.NewBuild can read the explicit prompt directly, without the
        /// field fallback that the Prompt property applies.
        /// </summary>
        internal readonly string mPrompt;

        public DQSelectColumnImpl(IDQExpression expression, string name,
                                  string prompt)
        {
            // Only the expression is mandatory; name and prompt may be null.
            PCheck.IsNotNullA(expression, "expression");

            mExpression = expression;
            mName = name;
            mPrompt = prompt;
        }

        #region IDQSelectColumn Members

        public IDQExpression Expression
        {
            get { return mExpression; }
        }

        public string Name
        {
            get { return mName; }
        }

        public string Prompt
        {
            get
            {
                // An explicit prompt wins, then the expression's field prompt, and null when the
                // expression maps to no field.
                if (mPrompt != null)
                    return mPrompt;

                IDFFieldCore field = Expression.GetDFField();

                if (field != null)
                    return field.Prompt;

                return null;
            }
        }

        public void ResolveJoin(JoinManager joinMan)
        {
            mExpression.ResolveJoin(joinMan);
        }

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            // The expression is cloned, while the name and prompt strings are shared. mPrompt is
            // passed instead of Prompt so that the clone does not turn the fallback prompt into an
            // explicit one.
            return new DQSelectColumnImpl((IDQExpression) mExpression.Clone(), Name, mPrompt);
        }

        #endregion

        #region IDQueryDom Members

        /// <summary>
        /// There are four cases. An explicit prompt with a field wraps that field under the prompt,
        /// and an explicit prompt without a field gives a default field typed from the expression
        /// with name and prompt. No prompt with a field returns the field unchanged, and with
        /// neither a default field with only the name is built.
        /// </summary>
        public IDFFieldCore GetDFField()
        {
            IDFFieldCore field = Expression.GetDFField();

            if (mPrompt != null)
            {
                if (field != null)
                {
                    return new PromptDFFieldWrap(field, Prompt);
                }

                return new DefaultDFField(
                    TypeDesc.Get(Expression.ExpressionType),
                    Name, Prompt);
            }

            if (field != null)
                return field;

            return new DefaultDFField(
                    TypeDesc.Get(Expression.ExpressionType),
                    Name);
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitSelectColumn(this);
        }

        #endregion
    }

    /// <summary>
    /// 动态查询对象的数据模型 (DQuery Document Object Model)
    /// </summary>
    [Serializable]
    public class DQueryDom : IDQStatement, ISelectableQuery
    {
        #region Fields

        /// <summary>
        /// Registered query tables, written ahead of the main statement by NewBuild and WrapCount,
        /// and turned into a QueryTableDom by Build.
        /// </summary>
        private readonly DQCTEDef mCTEDef;
        private readonly CloneableCollection<IDQSelectColumn> mColumns;
        private bool mDistinct;
        private readonly DQConditionedDom mWhere;
        private readonly DQConditionedDom mHaving;
        private readonly DQOrderBy mOrderBy;
        private readonly DQFromDom mFrom;
        private readonly DQGroupBy mGroupBy;
        /// <summary>
        /// Not serialized, so it is null after deserialization. When set, it is handed to every
        /// JoinManager created in CreateJoinMan.
        /// </summary>
        [NonSerialized]
        private JoinManager mOuterJoinMan;

        #endregion

        /// <summary>
        /// The alias becomes the only source, under an empty where.
        /// </summary>
        public DQueryDom(JoinAlias alias)
            : this(new DQFromDom(new DQDmoSource(alias)), new DQConditionedDom())
        {
        }

        internal DQueryDom(DQFromDom from)
            : this(from, null)
        {
        }

        /// <summary>
        /// Starts non-distinct with no columns; order by, group by, having, union and CTE parts
        /// become empty instances in the main constructor.
        /// </summary>
        public DQueryDom(DQFromDom from, DQConditionedDom where)
            : this(false, new CloneableCollection<IDQSelectColumn>(), from, where,
                   null, null, null, null, null)
        {
        }

        private string mComment = string.Empty;

        private SelectRange mRange = SelectRange.All;
        private readonly DQUnionItem mUnionNext = new DQUnionItem();

        #region Constructor

        /// <summary>
        /// Columns and from are required. Any other null part is replaced by an empty instance, so
        /// the matching properties never return null.
        /// </summary>
        internal DQueryDom(bool distinct,
            CloneableCollection<IDQSelectColumn> columns,
            DQFromDom from,
            DQConditionedDom where,
            DQOrderBy orderBy,
            DQGroupBy groupBy,
            DQConditionedDom having,
            DQUnionItem unionNext,
            DQCTEDef cteDef)
        {
            PCheck.IsNotNullA(columns, "columns");
            PCheck.IsNotNullA(from, "from");

            mDistinct = distinct;
            mColumns = columns;
            mFrom = from;
            mWhere = where ?? new DQConditionedDom();
            mOrderBy = orderBy ?? new DQOrderBy();
            mGroupBy = groupBy ?? new DQGroupBy();
            mUnionNext = unionNext ?? new DQUnionItem();
            mHaving = having ?? new DQConditionedDom();
            mCTEDef = cteDef ?? new DQCTEDef();
        }

        #endregion

        #region Properties

        internal DQCTEDef CTEDef
        {
            get { return mCTEDef; }
        }

        /// <summary>
        /// Matches by exact Type equality only; derived types do not count.
        /// </summary>
        public bool QueryTableRegisted(Type queryTableType)
        {
            return RegistedQueryTables.Any(item => item.QueryTableType == queryTableType);
        }

        private IList<DQCTEItem> RegistedQueryTables
        {
            get { return mCTEDef.Items; }
        }

        public Type RootType
        {
            // Resolved from the root source's DMO class.
            get { return From.RootSource.Alias.DmoSource.DmoClass.NeedDotNetType(); }
        }

        public IList<IDQSelectColumn> Columns
        {
            get { return mColumns; }
        }

        public bool Distinct
        {
            get { return mDistinct; }
            set { mDistinct = value; }
        }

        public string Comment
        {
            get { return mComment; }
            set { mComment = value; }
        }

        public DQConditionedDom Where
        {
            get { return mWhere; }
        }

        public DQConditionedDom Having
        {
            get { return mHaving; }
        }

        public DQOrderBy OrderBy
        {
            get { return mOrderBy; }
        }

        public DQFromDom From
        {
            get { return mFrom; }
        }

        public DQGroupBy GroupBy
        {
            get { return mGroupBy; }
        }

        public SelectRange Range
        {
            get { return mRange; }
            set { mRange = value; }
        }

        public DQUnionItem UnionNext
        {
            get { return mUnionNext; }
        }

        #endregion

        /// <summary>
        /// Wraps the given query as a subquery under the query table type. Nothing checks for
        /// duplicates, so registering the same type twice adds two items.
        /// </summary>
        public void RegisterQueryTable(Type queryTableType, IEnumerable<string> propertyNames, DQueryDom query)
        {
            var cteItem = new DQCTEItem(new SubQueryExpression(query), queryTableType, propertyNames);
            mCTEDef.Items.Add(cteItem);
        }

        /// <summary>
        /// Works on a clone, so this query is left unchanged. The range goes back to All so the
        /// count covers every row, and order by and columns are cleared in each union member.
        /// </summary>
        internal SqlExecutor AsCount(IMultiDbEnabled db)
        {
            var query = (DQueryDom)Clone();
            query.Range = SelectRange.All;
            for (DQueryDom i = query; i != null; i=i.UnionNext.Select)
            {
                i.OrderBy.Expressions.Clear();
                i.Columns.Clear();
            }

            // Only the first query's group by is checked. A grouped query is counted by wrapping,
            // because a plain count over it would give one count per group.
            if (query.GroupBy.Expressions.Count != 0)
            {
                return AsCountHasGroupBy(query, db);
            }

            if (UnionNext.Select != null)
            {
                return AsCountHasUnion(query, db);
            }

            // Without grouping or union, the emptied column list gets a single count column, and
            // the query runs as is.
            query.Columns.Add(DQSelectColumn.Count(null));
            return query.NewBuild(db);
        }

        private static SqlExecutor AsCountHasUnion(DQueryDom query, IMultiDbEnabled db)
        {
            // Every union member gets the same constant column, so the union lines up and the
            // outer count sees every combined row.
            for (DQueryDom i = query; i != null; i = i.UnionNext.Select)
            {
                AddCountField(i);
            }

            return WrapCount(query);
        }

        private static SqlExecutor WrapCount(DQueryDom query)
        {
            // Emits "select count(_DQCount._1234) from (<query>) _DQCount", preceded by any CTE
            // definitions. For example, a grouped query yielding 3 groups gives an inner result of
            // 3 rows of constant 1, so the count returns 3.
            return DQuerySqlVisitor.Build(
                new DQCompoundStatement
                    {
                        Statements =
                            {
                                query.CTEDef,
                                new DQSnippetStatement("select count(_DQCount._1234) from ("),
                                query,
                                new DQSnippetStatement(") _DQCount")
                            }
                    });
        }

        private static SqlExecutor AsCountHasGroupBy(DQueryDom query, IMultiDbEnabled db)
        {
            AddCountField(query);
            return WrapCount(query);
        }

        private static void AddCountField(DQueryDom query)
        {
            query.Columns.Add(DQSelectColumn.Create(DQExpression.ConstValue(1, null), "_1234"));
        }

        /// <summary>
        /// Resolves joins against a throwaway SelectDom. Only the side effects of join resolution
        /// on this query's parts are kept.
        /// </summary>
        public void BuildJoin()
        {
            CreateJoinMan(new SelectDom());
        }

        /// <summary>
        /// The from joins are built first, then columns, where, having and order by resolve against
        /// them. Group by is not resolved here.
        /// </summary>
        private JoinManager CreateJoinMan(SelectDom select)
        {
            var joinMan = new JoinManager(select.From,
                                          From.RootSource.Alias,
                                          false);

            // Links to an enclosing query's join manager when one has been set.
            if (OuterJoinMan != null)
                joinMan.OuterJoinMan = OuterJoinMan;
            From.BuildJoin(joinMan);

            foreach (IDQSelectColumn i in Columns)
                i.ResolveJoin(joinMan);
            Where.ResolveJoin(joinMan);
            Having.ResolveJoin(joinMan);
            OrderBy.BuildJoin(joinMan);

            return joinMan;
        }

        #region IDomainBuilder Members

        public ISqlDom Build(IMultiDbEnabled db)
        {
            return Build(db.DbProvider, db.DBMS);
        }

        public ISqlDom Build(DbProviderType dbProvider, DbmsType dbms)
        {
            // For a union, the first member's order by is written into the union's own OrderBy so
            // it sorts the whole result. Each later member gets a throwaway OrderByDom, so its
            // order by is dropped.
            if (UnionNext.Select != null)
            {
                var unionWraper = new UnionDom();

                SelectDom selectDom = BuildNoUnion(dbProvider, dbms, unionWraper.OrderBy);
                unionWraper.Items.Add(new UnionItem(selectDom, UnionType.Default));

                // Walks the chain until a member has no next select, and each item's Type decides
                // how it is joined.
                for (DQUnionItem i = UnionNext; i.Select != null; i = i.Select.UnionNext)
                {
                    selectDom = i.Select.BuildNoUnion(dbProvider, dbms,
                        new OrderByDom());
                    unionWraper.Items.Add(new UnionItem(selectDom, i.Type));
                }

                ISqlDom sqlDom = unionWraper;

                var support = sqlDom as ISupportQueryTableDom;
                // The query table part is attached only when the built tree supports it;
                // CreateQueryTableDom may return null.
                if (support != null)
                    support.QueryTableDom = CreateQueryTableDom(dbProvider, dbms);

                return sqlDom;
            }
            else
            {
                SelectDom selectDom = BuildNoUnion(dbProvider, dbms);
                ISqlDom sqlDom = selectDom;

                var support = sqlDom as ISupportQueryTableDom;
                if (support != null)
                    support.QueryTableDom = CreateQueryTableDom(dbProvider, dbms);

                return sqlDom;
            }
        }

        public SqlExecutor NewBuild(IMultiDbEnabled multiDb)
        {
            return NewBuild(multiDb.DbProvider, multiDb.DBMS);
        }

        public SqlExecutor NewBuild(DbProviderType dbProvider, DbmsType dbms)
        {
            // Any provider other than SqlClient is rejected with an ArgumentException before
            // anything is built.
            if (dbProvider != DbProviderType.SqlClient)
            {
                throw new ArgumentException("only sqlclient is supported", "dbProvider");
            }

            IDQStatement statement;

            // The CTE definitions are put before the statement only when at least one query table
            // is registered.
            if (CTEDef.Items.Count != 0)
            {
                statement = new DQCompoundStatement()
                                {
                                    Statements = {CTEDef, this}
                                };
            }
            else
            {
                statement = this;
            }

            return DQuerySqlVisitor.Build(statement);
        }

        #endregion

        private QueryTableDom CreateQueryTableDom(DbProviderType dbProvider, DbmsType dbms)
        {
            // Returns null when no query tables are registered.
            if (RegistedQueryTables == null || RegistedQueryTables.Count == 0)
                return null;

            var queryTable = new QueryTableDom();
            foreach (DQCTEItem item in RegistedQueryTables)
            {
                queryTable.Items.Add(item.ToSqlDom(dbProvider, dbms));
            }

            return queryTable;
        }

        /// <summary>
        /// orderby lets the caller redirect this query's order by, for example into a union
        /// wrapper. By default it goes into the select's own OrderBy.
        /// </summary>
        private SelectDom BuildNoUnion(DbProviderType dbProvider, DbmsType dbms, OrderByDom orderby = null)
        {
            var select = new SelectDom();

            // Joins must be resolved before the parts are built, because expression building reads
            // the join manager.
            JoinManager joinMan = CreateJoinMan(select);

            // The range is normalized for the target provider and DBMS.
            select.Range = Range.Normalize(dbProvider, dbms);

            NewBuild(joinMan, select, orderby ?? select.OrderBy);
            select.Distinct = Distinct;
            return select;
        }

        private void NewBuild(JoinManager joinMan, SelectDom select, OrderByDom orderby)
        {
            foreach (IDQSelectColumn i in Columns)
            {
                // The cast expects every column to be a DQSelectColumnImpl; any other
                // IDQSelectColumn throws InvalidCastException. Only the explicit prompt is passed,
                // never the fallback prompt.
                select.Columns.AddExpression(i.Expression.Build(joinMan),
                                                 ((DQSelectColumnImpl)i).mPrompt);
            }
            Where.Build(joinMan, select.Where);
            Having.Build(joinMan, select.Having);
            From.Build(joinMan, select);
            GroupBy.Build(joinMan, select.GroupBy);
            OrderBy.Build(joinMan, orderby);
        }

        public object Clone()
        {
            // Each part is cloned, and Range and Comment are copied through the initializer.
            // OuterJoinMan is not carried over.
            return new DQueryDom(Distinct, mColumns.Clone(), (DQFromDom)From.Clone(),
                                 (DQConditionedDom)Where.Clone(),
                                 (DQOrderBy)OrderBy.Clone(), (DQGroupBy)GroupBy.Clone(),
                                 (DQConditionedDom)Having.Clone(), UnionNext.Clone(), (DQCTEDef)mCTEDef.Clone())
                       {
                           Range = Range,
                           Comment = Comment
                       };
        }

        internal JoinManager OuterJoinMan
        {
            get { return mOuterJoinMan; }
            set { mOuterJoinMan = value; }
        }

        public static DQueryDom Parse(string dqlOrXDQuery)
        {
            // Parses with an empty parameter dictionary.
            return Parse(dqlOrXDQuery, CollectionUtil.GetNullDictionary<string, object>());
        }

        public static DQueryDom Parse(string dqlOrXDQuery, IDictionary<string, object> parameters)
        {
            // DQL is compiled and then built with the parameters; anything else is read as XDQuery
            // XML.
            if (IsDql(dqlOrXDQuery))
            {
                return DqlCompiler.Parse(dqlOrXDQuery).Build(new DqlContext(parameters));
            }
            else
            {
                return XDQuery.Parse(new StringReader(dqlOrXDQuery), parameters);
            }
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitDQueryDom(this);
        }

        /// <summary>
        /// Looks only at the first non-whitespace character: '&lt;' means XML and anything else
        /// means DQL. For example, "  &lt;q" gives false and " select" gives true, and an empty or
        /// all-whitespace string gives false, so it goes to the XDQuery parser.
        /// </summary>
        private static bool IsDql(string s)
        {
            foreach (char i in s)
            {
                if (i == '<')
                    return false;
                if (char.IsWhiteSpace(i))
                    continue;
                return true;
            }
            return false;
        }
    }
}
