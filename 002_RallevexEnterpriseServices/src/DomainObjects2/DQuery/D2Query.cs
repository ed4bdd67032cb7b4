/*
 * Builds the condition nodes of the DQuery tree and turns them into SqlDoms conditions.
 * DQCondition is a static factory whose overloads funnel into one another: a bare column name gets
 * JoinAlias.Empty, an alias and a column become DQExpression.Field, and a plain object becomes
 * DQExpression.Value. The last overload then either calls a DQExpression comparison or constructs
 * one of the condition classes below. Each condition class keeps its operands as IDQExpression,
 * forwards ResolveJoin to them, makes the SQL form in Build, dispatches to a visitor in Accept and
 * copies itself in Clone. DQGroupBy and DQJoinDmoSource call ResolveJoin on an expression before
 * Build, with the same JoinManager.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    #region DQCondition

    using System;
    using System.Collections.Generic;
    using Rallevex.EnterpriseServices.SqlDoms;
    using PCheck = Rallevex.Utils.PCheck;

    /// <summary>
    /// Each comparison from EQ to LessThanOrEqual has three shapes: column and value, alias column
    /// and value, and two alias columns. Each of these only builds operands and hands them to the
    /// two-expression overload. EQ also takes a column with an expression.
    /// </summary>
    public static class DQCondition {
        
        /// <summary>
        /// This is the single place where an alias and a column name become a field reference for
        /// the comparison overloads; Like and NotLike call DQExpression.Field directly instead.
        /// </summary>
        private static IDQExpression CreateColumnRef(JoinAlias alias, string column) {
            return DQExpression.Field(alias, column);
        }

        #region == ====================
        /// <summary>
        /// Uses JoinAlias.Empty as the alias. For example, EQ("Name", "x") ends as
        /// DQExpression.EQ(Field(JoinAlias.Empty, "Name"), Value("x")).
        /// </summary>
        public static IDQExpression EQ(string column, object example) {
            return EQ(JoinAlias.Empty, column, example);
        }

        /// <summary>
        /// This is the only comparison overload that pairs a column name with an arbitrary
        /// expression on the right; that expression is used as given and is not wrapped as a value.
        /// </summary>
        public static IDQExpression EQ(string column, IDQExpression expr) {
            IDQExpression expr1 = CreateColumnRef(JoinAlias.Empty, column);
            return EQ(expr1, expr);
        }
        
        /// <summary>
        /// The example is always handed to DQExpression.Value. An IDQExpression passed through this
        /// object parameter is therefore treated as a value rather than used as an operand.
        /// </summary>
        public static IDQExpression EQ(JoinAlias alias, string column, object example) {
            return EQ(CreateColumnRef(alias, column), DQExpression.Value(example));
        }

        /// <summary>
        /// Compares two columns, possibly under different aliases, which is the shape a join
        /// condition takes.
        /// </summary>
        public static IDQExpression EQ(
            JoinAlias alias1, string column1, JoinAlias alias2, string column2) {
            return EQ(CreateColumnRef(alias1, column1), CreateColumnRef(alias2, column2));
        }
        
        /// <summary>
        /// Every EQ overload ends here, and the node itself comes from DQExpression.EQ.
        /// </summary>
        public static IDQExpression EQ(IDQExpression expr1, IDQExpression expr2) {
            return DQExpression.EQ(expr1, expr2);
        }
        #endregion // ==
        
        #region <>
        /// <summary>
        /// Produces the &lt;&gt; comparison through the same chain as EQ, ending in
        /// DQExpression.InEQ.
        /// </summary>
        public static IDQExpression InEQ(string column, object example) {
            return InEQ(JoinAlias.Empty, column, example);
        }
        
        public static IDQExpression InEQ(JoinAlias alias, string column, object example) {
            return InEQ(CreateColumnRef(alias, column), DQExpression.Value(example));
        }
        
        public static IDQExpression InEQ(
            JoinAlias alias1, string column1, JoinAlias alias2, string column2) {
            return InEQ(CreateColumnRef(alias1, column1), CreateColumnRef(alias2, column2));
        }
        
        public static IDQExpression InEQ(IDQExpression expr1, IDQExpression expr2) {
            return DQExpression.InEQ(expr1, expr2);
        }
        #endregion // <>
        
        #region >
        /// <summary>
        /// Greater-than comparisons follow the same chain, ending in DQExpression.GreaterThan. The
        /// column is always passed as the first operand, so GreaterThan("Qty", 5) reaches
        /// GreaterThan(Field(Empty, "Qty"), Value(5)).
        /// </summary>
        public static IDQExpression GreaterThan(string column, object example) {
            return GreaterThan(JoinAlias.Empty, column, example);
        }
        
        public static IDQExpression GreaterThan(JoinAlias alias, string column, object example) {
            return GreaterThan(CreateColumnRef(alias, column), DQExpression.Value(example));
        }
        
        public static IDQExpression GreaterThan(
            JoinAlias alias1, string column1, JoinAlias alias2, string column2) {
            return GreaterThan(CreateColumnRef(alias1, column1), 
                CreateColumnRef(alias2, column2));
        }
        
        public static IDQExpression GreaterThan(IDQExpression expr1, IDQExpression expr2) {
            return DQExpression.GreaterThan(expr1, expr2);
        }
        #endregion // >
        
        #region >=
        /// <summary>
        /// Same chain as GreaterThan, ending in DQExpression.GreaterThanOrEqual.
        /// </summary>
        public static IDQExpression GreaterThanOrEqual(string column, object example) {
            return GreaterThanOrEqual(JoinAlias.Empty, column, example);
        }
        
        public static IDQExpression GreaterThanOrEqual(
            JoinAlias alias, string column, object example) {
            return GreaterThanOrEqual(CreateColumnRef(alias, column), 
                DQExpression.Value(example));
        }
        
        public static IDQExpression GreaterThanOrEqual(
                JoinAlias alias1, string column1, JoinAlias alias2, string column2) {
            return GreaterThanOrEqual(
                CreateColumnRef(alias1, column1), CreateColumnRef(alias2, column2));
        }
        
        public static IDQExpression GreaterThanOrEqual(IDQExpression expr1, IDQExpression expr2) {
            return DQExpression.GreaterThanOrEqual(expr1, expr2);
        }
        #endregion // >=
        
        #region <
        /// <summary>
        /// Same chain, ending in DQExpression.LessThan, with the column as the first operand.
        /// </summary>
        public static IDQExpression LessThan(string column, object example) {
            return LessThan(JoinAlias.Empty, column, example);
        }
        
        public static IDQExpression LessThan(JoinAlias alias, string column, object example) {
            return LessThan(CreateColumnRef(alias, column), DQExpression.Value(example));
        }
        
        public static IDQExpression LessThan(
            JoinAlias alias1, string column1, JoinAlias alias2, string column2) {
            return LessThan(
                CreateColumnRef(alias1, column1), CreateColumnRef(alias2, column2));
        }
        
        public static IDQExpression LessThan(IDQExpression expr1, IDQExpression expr2) {
            return DQExpression.LessThan(expr1, expr2);
        }
        #endregion // <
        
        #region <=
        /// <summary>
        /// Same chain, ending in DQExpression.LessThanOrEqual.
        /// </summary>
        public static IDQExpression LessThanOrEqual(string column, object example) {
            return LessThanOrEqual(JoinAlias.Empty, column, example);
        }
        
        public static IDQExpression LessThanOrEqual(JoinAlias alias, string column, object example)
        {
            return LessThanOrEqual(CreateColumnRef(alias, column), DQExpression.Value(example));
        }
        
        public static IDQExpression LessThanOrEqual(
            JoinAlias alias1, string column1, JoinAlias alias2, string column2) {
            return LessThanOrEqual(
                CreateColumnRef(alias1, column1), CreateColumnRef(alias2, column2));
        }
        
        public static IDQExpression LessThanOrEqual(IDQExpression expr1, IDQExpression expr2) {
            return DQExpression.LessThanOrEqual(expr1, expr2);
        }
        #endregion // <=
        
        #region LIKE
        /// <summary>
        /// Uses JoinAlias.Empty. Because direct defaults to false along this path, the pattern is
        /// always rewritten by FormatPattern.
        /// </summary>
        public static IDQExpression Like(string column, string pattern) {
            return Like(JoinAlias.Empty, column, pattern);
        }
        
        public static IDQExpression Like(JoinAlias alias, string column, string pattern) {
            return Like(DQExpression.Field(alias, column), pattern);
        }
        
        /// <summary>
        /// With direct false, DQLikeCondition.FormatPattern rewrites the pattern, so Like(expr,
        /// "abc") matches "%abc%". With direct true, the string is passed to the value expression
        /// unchanged.
        /// </summary>
        public static IDQExpression Like(
            IDQExpression expr, string pattern, bool direct = false) {
            return new DQLikeCondition(expr, pattern, false, direct);
        }
        #endregion // LIKE
        
        #region NOT LIKE
        public static IDQExpression NotLike(string column, string pattern) {
            return NotLike(JoinAlias.Empty, column, pattern);
        }
        
        public static IDQExpression NotLike(JoinAlias alias, string column, string pattern) {
            return NotLike(DQExpression.Field(alias, column), pattern);
        }
        
        /// <summary>
        /// Same as Like but sets the negation flag to true, which gives NOT LIKE.
        /// </summary>
        public static IDQExpression NotLike(
            IDQExpression expr, string pattern, bool direct = false) {
            return new DQLikeCondition(expr, pattern, true, direct);
        }
        #endregion // NOT LIKE
        
        #region AND
        /// <summary>
        /// The cast selects the IEnumerable overload. Without it, the array would bind to this
        /// params overload again and recurse without end.
        /// </summary>
        public static IDQExpression And(params IDQExpression[] conditions) {
            return And((IEnumerable<IDQExpression>)conditions);
        }
        
        public static IDQExpression And(IEnumerable<IDQExpression> conditions) {
            return CreateConditionGroup(conditions, SqlConditionGroupOperator.And);
        }
        #endregion // AND
        
        #region OR
        /// <summary>
        /// The cast is needed for the same reason as in And.
        /// </summary>
        public static IDQExpression Or(params IDQExpression[] conditions) {
            return Or((IEnumerable<IDQExpression>)conditions);
        }
        
        public static IDQExpression Or(IEnumerable<IDQExpression> conditions) {
            return CreateConditionGroup(conditions, SqlConditionGroupOperator.Or);
        }
        #endregion // OR
        
        /// <summary>
        /// Copies the conditions into a new list, so the caller's array or collection can change
        /// later without altering the group. The group keeps this list and exposes it through
        /// Conditions.
        /// </summary>
        private static IDQExpression CreateConditionGroup(
                IEnumerable<IDQExpression> conditions, SqlConditionGroupOperator oper) {
            return new DQGroupCondition(oper, new List<IDQExpression>(conditions));
        }
        
        /// <summary>
        /// Wraps the condition in a DQNotCondition, which always negates it when built.
        /// </summary>
        public static IDQExpression Not(IDQExpression condition) {
            return new DQNotCondition(condition);
        }
        
        /// <summary>
        /// The false flag gives IS NULL; IsNotNull below passes true for IS NOT NULL.
        /// </summary>
        public static IDQExpression IsNull(IDQExpression expression) {
            return new DQIsNullCondition(expression, false);
        }
        
        public static IDQExpression IsNotNull(IDQExpression expression) {
            return new DQIsNullCondition(expression, true);
        }
        
        /// <summary>
        /// The params array is stored by DQInListCondition as given, so an array passed in directly
        /// stays shared with the caller. An empty list is accepted and built as a constant
        /// condition.
        /// </summary>
        public static IDQExpression InList(IDQExpression expr, params IDQExpression[] list) {
            return new DQInListCondition(false, expr, list);
        }

        public static IDQExpression NotInList(IDQExpression expr, params IDQExpression[] list) {
            return new DQInListCondition(true, expr, list);
        }

        /// <summary>
        /// 子查询必须有一个列，请通过 <see cref="DQSelectColumns.Build"/> 
        /// 创建并通过 <see cref="DQSelectColumn.As"/> 指定别名
        /// </summary>
        public static IDQExpression InSubQuery(IDQExpression expr, DQueryDom subQuery) {
            // The subquery is wrapped by DQExpression.SubQuery with negation false; NotInSubQuery
            // passes true.
            return new DQInSubQueryCondtion(false, expr, DQExpression.SubQuery(subQuery));
        }
        
        /// <summary>
        /// 子查询必须有一个列，请通过 <see cref="DQSelectColumns.Build"/> 
        /// 创建并通过 <see cref="DQSelectColumn.As"/> 指定别名
        /// </summary>
        public static IDQExpression NotInSubQuery(IDQExpression expr, DQueryDom subQuery) {
            return new DQInSubQueryCondtion(true, expr, DQExpression.SubQuery(subQuery));
        }
        
        public static IDQExpression Between(IDQExpression expr, IDQExpression low, IDQExpression high) {
            return new DQBetweenCondition(false, expr, low, high);
        }
        
        /// <summary>
        /// Plain bounds are wrapped with DQExpression.Value, so Between(expr, 1, 10) reaches
        /// DQBetweenCondition(false, expr, Value(1), Value(10)).
        /// </summary>
        public static IDQExpression Between(IDQExpression expr, object low, object high) {
            return Between(expr, DQExpression.Value(low), DQExpression.Value(high));
        }

        /// <summary>
        /// The field name goes through the one-argument DQExpression.Field, so no alias is given.
        /// </summary>
        public static IDQExpression Between(string field, object low, object high) {
            return Between(DQExpression.Field(field), low, high);
        }

        /// <summary>
        /// This is the negated form: the same three operands with the flag set to true.
        /// </summary>
        public static IDQExpression NotBetween(IDQExpression expr, IDQExpression low, IDQExpression high) {
            return new DQBetweenCondition(true, expr, low, high);
        }

        public static IDQExpression NotBetween(IDQExpression expr, object low, object high) {
            return NotBetween(expr, DQExpression.Value(low), DQExpression.Value(high));
        }

        public static IDQExpression NotBetween(string field, object low, object high) {
            return NotBetween(DQExpression.Field(field), low, high);
        }

        /// <summary>
        /// 必须关联外层表以得出有意义的结果
        /// </summary>
        public static IDQExpression Exists(IDQExpression subQuery) {
            // The expression is passed on unchanged; unlike InSubQuery, no subquery wrapping
            // happens here.
            return new DQExistsCondition(subQuery);
        }
    }
    #endregion

    #region DQGroupCondition
    //-------------------
    /// <summary>
    /// 表示条件组的类,注意条件组是或(Or) 与(And) 的逻辑操作
    /// </summary>
    /// <seealso cref="DQExpression"/>

    [Serializable]
    public class DQGroupCondition : IDQExpression, ICloneable, IDQueryDom
    {
        //------------------------------
        //外部方法定义区
        //------------------------------
        //构造函数
        /// <summary>
        /// 创建表示条件组的对象； 默认的逻辑关系是And 
        /// </summary>
        internal DQGroupCondition() : this(SqlConditionGroupOperator.And) {
        }

        /// <summary>
        /// Holds the child conditions. The constructors store the list they receive by reference,
        /// so adding to Conditions changes this group.
        /// </summary>
        private readonly IList<IDQExpression> mConditions = 
            new List<IDQExpression>();

        /// <summary>
        /// 创建表示条件组的对象，并指定逻辑关系是And 或者 Or
        /// <param name="operator">逻辑操作是And 或者 Or </param>
        /// </summary>
        internal DQGroupCondition(SqlConditionGroupOperator @operator) : 
            this(@operator, new List<IDQExpression>()) {
        }
        
        /// <summary>
        /// Takes the list without copying it. DQCondition.CreateConditionGroup passes a fresh list,
        /// so groups made there never share the caller's collection.
        /// </summary>
        internal DQGroupCondition(SqlConditionGroupOperator @operator, 
            IList<IDQExpression> condtions) {
            mOperator = @operator;
            mConditions = condtions;
        }

        /// <summary>
        /// This can be changed after construction through Operator. Build reads it only at build
        /// time, so the last value set before Build decides between AND and OR.
        /// </summary>
        private SqlConditionGroupOperator mOperator;
        
        /// <summary>
        /// 得到或者设置条件组之间的逻辑操作符
        /// </summary>
        public SqlConditionGroupOperator Operator {
            get { return mOperator; }
            set { mOperator = value; }
        }
        
        //得到内部的条件集合的引用
        public IList<IDQExpression> Conditions {
            get { return mConditions; }
        }

        /// <summary>
        /// 构造表达式
        /// </summary>
        public ISqlDom Build(JoinManager joinMan) {
            // Creates an empty SqlConditionGroup and lets the protected overload fill it.
            SqlConditionGroup grp = new SqlConditionGroup();
            Build(joinMan, grp);
            return grp;
        }

        //生成SQl条件表达式
        protected void Build(JoinManager joinMan, SqlConditionGroup conditions) {
            // Sets the operator first, then adds each child's built form in list order, so the SQL
            // keeps the order in which conditions were added. ResolveJoin runs as a separate pass
            // over the same children.
            conditions.Operator = Operator;

            foreach (IDQExpression exp in Conditions)	{
                conditions.Add(exp.Build(joinMan));
            }
        }

        /// <summary>
        /// Forwards to every child, so each child resolves against the JoinManager before Build.
        /// </summary>
        public void ResolveJoin(JoinManager joinMan) {
            foreach (IDQExpression exp in Conditions)
                exp.ResolveJoin(joinMan);
        }

        //------------------------------
        //外部方法定义区完
        //------------------------------

        private static List<IDQExpression> Clone(
            ICollection<IDQExpression> list) {
            // Each child is cloned through its own Clone into a new list sized to the source
            // count.
            List<IDQExpression> newList = new List<IDQExpression>(list.Count);
            foreach (IDQExpression q in list)
                newList.Add((IDQExpression)q.Clone());
            return newList;
        }

        /// <summary>
        /// Used by Clone; it copies the operator and a new list of cloned children.
        /// </summary>
        protected DQGroupCondition(DQGroupCondition from) {
            mOperator = from.Operator;
            mConditions = Clone(from.Conditions);
        }

        object ICloneable.Clone() {
            return new DQGroupCondition(this);
        }

        public void Accept(IDQueryDomVisitor visitor) {
            visitor.VisitGroupCondition(this);
        }

        /// <summary>
        /// Reports bool for the whole group. DQDataReader picks its converter from ExpressionType
        /// if such an expression is selected as a column.
        /// </summary>
        public Type ExpressionType {
            get { return typeof(bool); }
        }
    }
    #endregion

    #region DQInListCondition
    //-------------------
    /// <summary>
    /// 代表表达式 InList(expression, list...) 和 NotInList(expression, list...)
    /// </summary>
    [Serializable]
    public sealed class DQInListCondition : DQNotableCondition, 
        IDQExpression, ICloneable, IDQueryDom
    {
        /// <summary>
        /// Holds the items to compare against; an empty array is allowed.
        /// </summary>
        private readonly IDQExpression[] mList;

        public DQInListCondition(bool not, IDQExpression left, IDQExpression[] list)
            : base(not, left)
        {
            PCheck.IsNotNullA(list, "list");
            this.mList = list;
        }

        public IList<IDQExpression> List {
            get { return this.mList; }
        }
        
        public ISqlDom Build(JoinManager joinMan)
        {
            // An empty list cannot be written as IN (). Because x IN () matches nothing, it
            // becomes the constant 1=2, and because NOT IN () matches everything, it becomes 1=1.
            // The left expression is not built in this case.
            if (List.Count == 0) {
                // 生成等价的表达式
                return Not ? 
                    SqlExpression.Snippet("1=1") : SqlExpression.Snippet("1=2");
            }
            
            // Builds the left expression first, then appends each item's built form in array
            // order.
            InListCondition cond = new 
                InListCondition(Expression.Build(joinMan), Not);
            
            foreach (IDQExpression expr in mList)
                cond.List.Add(expr.Build(joinMan));

            return cond;
        }

        public void Accept(IDQueryDomVisitor visitor) {
            visitor.VisitInList(this);
        }

        /// <summary>
        /// Resolves the left expression and then every list item.
        /// </summary>
        public void ResolveJoin(JoinManager joinMan) {
            Expression.ResolveJoin(joinMan);
            foreach (IDQExpression expr in mList)
                expr.ResolveJoin(joinMan);
        }

        /// <summary>
        /// The left expression is cloned, but Array.Clone copies only the array. The clone
        /// therefore shares the item expressions with the original.
        /// </summary>
        public object Clone() {
            return new DQInListCondition(Not, 
                (IDQExpression)Expression.Clone(), 
                (IDQExpression[])mList.Clone());
        }
    } 
    #endregion

    #region DQInSubQueryCondtion

    /// <summary>
    /// 代表关系表达式： IN 或者 NOT IN
    /// </summary>
    [Serializable]
    public sealed class DQInSubQueryCondtion : DQNotableCondition, IDQExpression, ICloneable, IDQueryDom
    {
        /// <summary>
        /// Holds the subquery as an expression, as DQCondition wraps it through
        /// DQExpression.SubQuery.
        /// </summary>
        private readonly IDQExpression mSubQuery;

        public DQInSubQueryCondtion(bool not, IDQExpression expr,
            IDQExpression subQuery)
            : base(not, expr) {
            mSubQuery = subQuery;
        }

        public IDQExpression SubQuery {
            get { return mSubQuery; }
        }

        public ISqlDom Build(JoinManager joinMan) {
            // Builds the outer expression and the subquery with the same JoinManager and passes
            // the negation flag on.
            return new InSubQueryCondition(Expression.Build(joinMan), SubQuery.Build(joinMan), Not);
        }

        public void Accept(IDQueryDomVisitor visitor) {
            visitor.VisitInSubQuery(this);
        }

        /// <summary>
        /// Resolves both sides, the outer expression first.
        /// </summary>
        public void ResolveJoin(JoinManager joinMan) {
            Expression.ResolveJoin(joinMan);
            SubQuery.ResolveJoin(joinMan);
        }

        public object Clone() {
            return new DQInSubQueryCondtion(Not, (IDQExpression)Expression.Clone(), (IDQExpression)SubQuery.Clone());
        }
    }
    #endregion // DQInSubQueryCondtion

    #region DQIsNullCondition
    //-------------------
    //主要的实现类
    /// <summary>
    /// 代表表达式 Is [Not] Null
    /// </summary>
    [Serializable]
    public sealed class DQIsNullCondition : DQNotableCondition, 
        IDQExpression, ICloneable, IDQueryDom
    {
        /// <summary>
        /// The arguments run expression first, then flag, which is the reverse of the base
        /// constructor. False means IS NULL and true means IS NOT NULL.
        /// </summary>
        public DQIsNullCondition(IDQExpression expr, bool not) : base(not, expr)
        {
        }

        public ISqlDom Build(JoinManager joinMan)
        {
            return new IsNullCondition(Expression.Build(joinMan), Not);
        }

        public void Accept(IDQueryDomVisitor visitor) {
            visitor.VisitIsNull(this);
        }
        public void ResolveJoin(JoinManager joinMan)
        {
            Expression.ResolveJoin(joinMan);
        }

        public object Clone() {
            return new DQIsNullCondition((IDQExpression)Expression.Clone(), Not);
        }
    }
    #endregion

    #region DQLikeCondition
    //-------------------

    // LIKE 包含运算
    /// <summary>
    /// 代表表达式 [Not] Like
    /// </summary>
    [Serializable]
    public sealed class DQLikeCondition : DQNotableCondition, IDQExpression, ICloneable, IDQueryDom
    {
        /// <summary>
        /// Built as a value expression when the pattern comes from a string, so Build treats the
        /// pattern like any other operand.
        /// </summary>
        private readonly IDQExpression mPatternExpr;

        /// <param name="pattern">样式称，允许开头的 ^ 和 $ 代表 [开头] 和 [结尾]</param>
        /// <param name="direct">是否直接传递正则表达式给数据库</param>
        public DQLikeCondition(IDQExpression expr, string pattern, bool not, bool direct)
            : base(not, expr)
        {
            // Checked before formatting, since FormatPattern reads pattern.Length.
            PCheck.IsNotNullA(pattern, "pattern");
            // With direct true, the string is used unchanged; otherwise FormatPattern applies the
            // ^ and $ anchors and the % wildcards.
            pattern = direct ? pattern : FormatPattern(pattern);
            this.mPatternExpr = DQExpression.Value(pattern);
        }

        /// <summary>
        /// Takes the pattern expression as it is, with no formatting. Clone relies on this because
        /// formatting is not idempotent: "^abc" becomes "abc%", and formatting that again would
        /// give "%abc%".
        /// </summary>
        public DQLikeCondition(IDQExpression expr, IDQExpression patternExpr, bool not)
            : base(not, expr)
        {
            this.mPatternExpr = patternExpr;
        }

        public IDQExpression PatternExpr
        {
            get { return mPatternExpr; }
        }

        /// <summary>
        /// Adds a leading % unless the pattern starts with ^ or %, and a trailing % unless it ends
        /// with $ or %, dropping the ^ and $ themselves. For example, "abc" gives "%abc%", "^abc"
        /// gives "abc%", "abc$" gives "%abc", "^abc$" gives "abc" and "%abc" gives "%abc%". A ^ or
        /// $ in the middle is kept as text.
        /// </summary>
        private static string FormatPattern(string pattern)
        {
            // An empty pattern gets no wildcards, so it stays empty.
            if (pattern.Length == 0)
                return pattern;

            char open = pattern[0];
            // For a one-character pattern, open and close are the same character, so "^" and "$"
            // each become "%", while "^$" becomes "".
            char close = pattern[pattern.Length - 1];

            int offset = 0;             // 起始指针，默认为 0 而为 ^ 时为 1
            int length = pattern.Length;    // 省略后的长度

            bool firstPercent;

            // 如果前面是 ^ 则开始部分的 % 被省略
            if (open == '^')
            {
                offset = 1;
                --length;
                firstPercent = false;
            }
            else
            {
                firstPercent = (open != '%');
            }

            bool lastPercent;

            // 如果后面是 $ 则结尾部分的 % 被省略
            if (close == '$')
            {
                // Each anchor shortens the copied length by one; for "^abc$", offset is 1 and
                // length is 3, so Substring yields "abc".
                --length;
                lastPercent = false;
            }
            else
            {
                lastPercent = (close != '%');
            }

            // The extra capacity covers the two wildcards that may be added.
            System.Text.StringBuilder fmt = new System.Text.StringBuilder(pattern.Length + 2);

            if (firstPercent)
                fmt.Append('%');

            fmt.Append(pattern.Substring(offset, length));

            if (lastPercent)
                fmt.Append('%');

            return fmt.ToString();
        }

        public ISqlDom Build(JoinManager joinMan)
        {
            // Builds the matched expression and the pattern expression with the same JoinManager
            // and passes the negation flag on.
            return new LikeCondition(Expression.Build(joinMan), PatternExpr.Build(joinMan), Not);
        }

        public void Accept(IDQueryDomVisitor visitor) {
            visitor.VisitLike(this);
        }
        public void ResolveJoin(JoinManager joinMan)
        {
            Expression.ResolveJoin(joinMan);
        }

        /// <summary>
        /// Clones the pattern expression as well, using the constructor that skips formatting.
        /// </summary>
        public object Clone() {
            return new DQLikeCondition((IDQExpression)Expression.Clone(), (IDQExpression)PatternExpr.Clone(), Not);
        }
    }
    #endregion // DQLikeCondition

    #region DQNotCondition
    //-------------------

    //主要的实现类
    /// <summary>
    /// 代表表达式 Not(expression)
    /// </summary>
    [Serializable]
    public sealed class DQNotCondition : DQNotableCondition, IDQExpression, ICloneable, IDQueryDom
    {
        /// <summary>
        /// The base flag is always true here. Build does not read it and always wraps the child in
        /// SqlCondition.Not.
        /// </summary>
        public DQNotCondition(IDQExpression condition) : base(true, condition)
        {
            // Rejects a null condition; the check runs after the base constructor has already
            // stored it.
            PCheck.IsNotNullA(condition, "condition");
        }

        public ISqlDom Build(JoinManager joinMan)
        {
            return SqlCondition.Not(Expression.Build(joinMan));
        }

        public void Accept(IDQueryDomVisitor visitor) {
            visitor.VisitNot(this);
        }

        public void ResolveJoin(JoinManager joinMan)
        {
            Expression.ResolveJoin(joinMan);
        }

        public object Clone() {
            return new DQNotCondition((IDQExpression)Expression.Clone());
        }
    }
    #endregion // DQNotCondition
}
//-----------
// EOF
