/*
 * Turns a query DOM of DQ statements, conditions and expressions into SQL Server text plus its
 * parameters. Build first resolves joins through DQuerySqlJoinVisitor, then walks the tree with
 * one visitor whose Visit methods append their fragments to a shared DQuerySqlBuffer. Sub-queries,
 * union branches, CTE bodies and insert-select sources recurse through DoBuild with that same
 * buffer, so all their text and parameters end up in the single SqlExecutor returned at the top.
 * Empty clauses are left out either by count checks or by saving buffer positions and passing them
 * to RevertIfNotChanged.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Rallevex.EnterpriseServices.SqlDoms;
    using Rallevex.Utils.Data;
    using Rallevex.Utils.TypeDescs;

    internal sealed class DQuerySqlVisitor : IDQueryDomVisitor {
        private readonly DQuerySqlBuffer mBuf;
        /// <summary>
        /// True for a union branch; such a branch writes no order by, so only the outermost select
        /// sorts the combined result.
        /// </summary>
        private readonly bool mIsSubUnion;
        private readonly JoinManager2 mJoinMan;

        private DQuerySqlVisitor(bool isSubUnion, JoinManager2 joinMan, DQuerySqlBuffer sqlBuf) {
            this.mIsSubUnion = isSubUnion;
            this.mJoinMan = joinMan;
            // A null buffer means a top-level build. Nested builds pass the parent's buffer so
            // their SQL and parameters join the same output.
            this.mBuf = sqlBuf ?? new DQuerySqlBuffer();
        }

        public static SqlExecutor Build(IDQStatement dquery) {
            return DoBuild(dquery);
        }

        private static SqlExecutor DoBuild(IDQStatement dquery,
                                           bool isSubUnion = false,
                                           JoinManager2 outer = null,
                                           DQuerySqlBuffer sqlBuf = null) {
            // The join manager is built before visiting because field references take their SQL
            // alias names from it. Passing outer lets a nested query reuse the aliases of the
            // enclosing one. For nested calls the returned SqlExecutor is discarded, since the
            // text is already in the shared buffer.
            var joinMan = DQuerySqlJoinVisitor.BuildJoinMan(dquery, outer);
            var visitor = new DQuerySqlVisitor(isSubUnion, joinMan, sqlBuf);
            dquery.Accept(visitor);
            return new SqlExecutor(visitor.mBuf.ToString(), visitor.mBuf.Parameters);
        }

        public void VisitLenFunction(DQLenFunction expression) {
            mBuf.Append("len(");
            expression.Inner.Accept(this);
            mBuf.Append(')');
        }

        public void VisitLiteral(DQLiteralExpression expression) {
            mBuf.Append(expression.Literal);
        }

        public void VisitBinaryOperation(BinaryOperationExpression expression) {
            mBuf.Append('(');
            expression.Left.Accept(this);
            AppendBinOperator(expression.Operator);
            expression.Right.Accept(this);
            mBuf.Append(')');
        }

        private void AppendBinOperator(SqlBinaryOperatorType op) {
            mBuf.AppendSpace();
            mBuf.Append(BinOperatorToSql(op));
            mBuf.AppendSpace();
        }

        /// <summary>
        /// Add and StringConcat both map to +, which SQL Server also uses for string concatenation.
        /// An unlisted operator throws ArgumentOutOfRangeException.
        /// </summary>
        internal static string BinOperatorToSql(SqlBinaryOperatorType binOp) {
            switch (binOp) {
                case SqlBinaryOperatorType.Add:
                case SqlBinaryOperatorType.StringConcat:
                    return "+";
                case SqlBinaryOperatorType.Equal:
                    return "=";
                case SqlBinaryOperatorType.Subtract:
                    return "-";
                case SqlBinaryOperatorType.Multiply:
                    return "*";
                case SqlBinaryOperatorType.Divide:
                    return "/";
                case SqlBinaryOperatorType.InEqual:
                    return "<>";
                case SqlBinaryOperatorType.GreaterThan:
                    return ">";
                case SqlBinaryOperatorType.GreaterThanOrEqual:
                    return ">=";
                case SqlBinaryOperatorType.LessThan:
                    return "<";
                case SqlBinaryOperatorType.LessThanOrEqual:
                    return "<=";
                case SqlBinaryOperatorType.BitAnd:
                    return "&";
                case SqlBinaryOperatorType.BitOr:
                    return "|";
                case SqlBinaryOperatorType.BitXor:
                    return "^";
                default:
                    throw new ArgumentOutOfRangeException("binOp");
            }
        }

        public void VisitCount(CountExpression expression) {
            mBuf.Append("count(");
            mBuf.AppendIf(expression.Distinct, "distinct ");
            // A null inner expression renders count(*).
            if (expression.InnerExpr == null)
                mBuf.Append('*');
            else
                expression.InnerExpr.Accept(this);
            mBuf.Append(')');
        }

        public void VisitDQDateDiffFunction(DQDateDiffFunction expression) {
            mBuf.Append("datediff(" + expression.DatePart + ", ");
            expression.Left.Accept(this);
            mBuf.Append(", ");
            expression.Right.Accept(this);
            mBuf.Append(')');
        }

        /// <summary>
        /// Writes the SQL alias followed by a dot. When the join manager has no name for the alias,
        /// nothing is written and the column that follows stays unqualified.
        /// </summary>
        public void VisitAlias(JoinAlias alias) {
            var name = this.TranslateAlias(alias);
            if (name != null) {
                mBuf.AppendIdentify(name);
                mBuf.Append('.');
            }
        }

        /// <summary>
        /// Renders case [expr] when a then b ... [else c] end from a flat Expressions list of
        /// alternating when and then items.
        /// </summary>
        public void VisitCase(DQCaseExpression expression) {
            mBuf.Append("case");
            AppendCaseExpr(expression);
            AppendCaseWhen(expression);
            AppendElse(expression);
            mBuf.Append(" end");
        }

        private void AppendElse(DQCaseExpression expression) {
            // An odd item count means the last item is the else value. For example, five items
            // give two when/then pairs and an else taken from item 4.
            if (expression.Expressions.Count() % 2 != 0) {
                mBuf.Append(" else ");
                expression.Expressions.Last().Accept(this);
            }
        }

        private void AppendCaseWhen(DQCaseExpression expression) {
            // The bound Count() - 1 stops before a trailing unpaired item, so the else value is
            // never read as a when without a then.
            for (int i = 0; i < expression.Expressions.Count() - 1; i += 2) {
                mBuf.Append(" when ");
                expression.Expressions[i].Accept(this);
                mBuf.Append(" then ");
                expression.Expressions[i + 1].Accept(this);
            }
        }

        private void AppendCaseExpr(DQCaseExpression expression) {
            if (expression.CaseExpr != null) {
                mBuf.AppendSpace();
                expression.CaseExpr.Accept(this);
            }
        }

        public void VisitDateToChar(DQDateToCharFunction expression) {
            // Each format becomes a varchar cast of a year, month, day or quarter function; an
            // unlisted format throws ArgumentException with the format name.
            switch (expression.Format) {
                case DateFormat.Year:
                    AppendDateToCharYear(expression);
                    break;
                case DateFormat.Month:
                    AppendDateToCharMonth(expression);
                    break;
                case DateFormat.Day:
                    AppendDateToCharDay(expression);
                    break;
                case DateFormat.Quarter:
                    AppendDateToCharQuarter(expression);
                    break;
                case DateFormat.YearMonth:
                    AppendDateToCharFearMonth(expression);
                    break;
                default:
                    throw new ArgumentException(expression.Format.ToString());
            }
        }

        /// <summary>
        /// Concatenates the year text and the month text, each followed by its own literal suffix,
        /// inside parentheses. A date in March 2020 gives '2020' plus suffix, then '3' plus suffix,
        /// because month() yields an integer with no leading zero.
        /// </summary>
        private void AppendDateToCharFearMonth(DQDateToCharFunction expression) {
            mBuf.Append('(');
            AppendDateToCharYear(expression);
            mBuf.Append(" + '年' + ");
            AppendDateToCharMonth(expression);
            mBuf.Append(" + '月')");
        }

        private void AppendDateToCharQuarter(DQDateToCharFunction expression) {
            DoAppendDateToChar(expression, "datepart(quarter, ", "2");
        }

        private void AppendDateToCharDay(DQDateToCharFunction expression) {
            DoAppendDateToChar(expression, "day(", "2");
        }

        private void AppendDateToCharMonth(DQDateToCharFunction expression) {
            DoAppendDateToChar(expression, "month(", "2");
        }

        private void AppendDateToCharYear(DQDateToCharFunction expression) {
            DoAppendDateToChar(expression, "year(", "4");
        }

        /// <summary>
        /// The func argument already includes its opening parenthesis. For example, year( with size
        /// 4 yields cast(year(x) as varchar(4)).
        /// </summary>
        private void DoAppendDateToChar(DQDateToCharFunction expression,
                                        string func,
                                        string size) {
            mBuf.Append("cast(");
            mBuf.Append(func);
            expression.Expr.Accept(this);
            mBuf.Append(") as varchar(");
            mBuf.Append(size);
            mBuf.Append("))");
        }

        public void VisitGroupCondition(DQGroupCondition expression) {
            // Parentheses are used only when the group has more than one condition.
            bool isConditionGroup = expression.Conditions.Count > 1;
            var pos = mBuf.SavePosition();
            mBuf.AppendIf(isConditionGroup, "(");
            int savedPos = mBuf.SavePosition();
            string conds = SqlConditionGroupOperatorToSql(expression.Operator);
            Join(expression.Conditions, conds);
            // The positions before and after the opening parenthesis are passed to
            // RevertIfNotChanged once the children are joined. The closing parenthesis is added
            // only when that call returns false.
            if (!mBuf.RevertIfNotChanged(pos, savedPos)) {
                mBuf.AppendIf(isConditionGroup, ")");
            }
        }

        private static string SqlConditionGroupOperatorToSql(SqlConditionGroupOperator op) {
            switch (op) {
                case SqlConditionGroupOperator.And:
                    return " and ";
                case SqlConditionGroupOperator.Or:
                    return " or ";
                default:
                    throw new ArgumentOutOfRangeException("op");
            }
        }

        public void VisitIfNull(DQIfNullFunction expression) {
            mBuf.Append("isnull(");
            expression.Left.Accept(this);
            mBuf.Append(", ");
            expression.Right.Accept(this);
            mBuf.Append(')');
        }

        public void VisitInList(DQInListCondition expression) {
            // An empty list cannot be written as in (), so it becomes a constant predicate
            // instead. The in case gets 1=2, which never matches, and the not in case gets 1=1,
            // which always matches.
            if (expression.List.Count == 0) {
                mBuf.Append(expression.Not ? "1=1" : "1=2");
                // 取反
                return;
            }
            expression.Expression.Accept(this);
            mBuf.Append(expression.Not ? " not in (" : " in (");
            Join(expression.List, ", ");
            mBuf.Append(')');
        }

        public void VisitInSubQuery(DQInSubQueryCondtion expression) {
            expression.Expression.Accept(this);
            mBuf.Append(expression.Not ? " not in " : " in ");
            expression.SubQuery.Accept(this);
        }

        public void VisitSubQuery(SubQueryExpression expression) {
            mBuf.Append('(');
            // The nested query shares this buffer and join manager, so its parameters and its
            // references to outer aliases stay consistent with the enclosing statement.
            DoBuild(expression.Query, false, this.mJoinMan, this.mBuf);
            mBuf.Append(')');
        }

        /// <summary>
        /// Clauses follow SQL order: select, from, implicit joins, where, group by, having, then
        /// any union chain. Order by comes last so it sorts the whole union, and union branches
        /// skip it.
        /// </summary>
        public void VisitDQueryDom(DQueryDom dqueryDom) {
            AppendComment(dqueryDom.Comment);
            AppendSelectClause(dqueryDom);
            dqueryDom.From.Accept(this);
            AppendImplictJoins();
            AppendWhere(dqueryDom.Where);
            dqueryDom.GroupBy.Accept(this);
            AppendHaving(dqueryDom.Having);
            dqueryDom.UnionNext.Accept(this);
            AppendOrderBy(dqueryDom);
        }

        private void AppendComment(string comment) {
            if (comment.Length != 0) {
                mBuf.Append("/* ");
                mBuf.Append(comment.Replace("*/", "* /"));
                mBuf.Append(" */");
            }
        }

        /// <summary>
        /// The first loop adds a left outer join for each implicit alias that has join conditions,
        /// skipping those without any. Its on-condition is built as a DQ condition tree. Each left
        /// side is the implicit alias found for that condition's left DMO class.
        /// </summary>
        private void AppendImplictJoins() {
            foreach (JoinAlias alias in mJoinMan.mJoinAlias) {
                if (alias.Joins.Length == 0)
                    continue;
                mBuf.Append(" left outer join ");
                mBuf.AppendIdentify(alias.DmoSource.MappedDBObject);
                mBuf.AppendSpace();
                mBuf.AppendIdentify(TranslateAlias(alias));
                mBuf.Append(" on ");
                IDQExpression cond = DQCondition.And(alias.Joins.Select(
                                                                        x => DQCondition.EQ(
                                                                                            mJoinMan.FindImplictAlias(
                                                                                            x.LeftDmoClass.NeedDotNetType()),
                                                                                            x.LeftProp, alias,
                                                                                            x.RightProp)));
                cond.Accept(this);
            }

            // Entries are keyed by the referring and the referred alias, and the value holds the
            // SQL alias names of both sides. Each join condition equates a column under the first
            // name with one under the second. Several conditions are and-ed and wrapped in one
            // more pair of parentheses.
            foreach (var kv in mJoinMan.mJoin2Alias) {
                Tuple<JoinAlias, JoinAlias> key = kv.Key;
                Tuple<string, string> value = kv.Value;
                if (key.Item2.Joins.Length == 0)
                    continue;
                JoinAlias alias = key.Item2;
                {
                    mBuf.Append(" left outer join ");
                    mBuf.AppendIdentify(alias.DmoSource.MappedDBObject);
                    mBuf.AppendSpace();
                    mBuf.AppendIdentify(value.Item2);
                    mBuf.Append(" on ");
                    bool first = true;
                    if (alias.Joins.Length > 1)
                        mBuf.Append('(');
                    foreach (JoinCondition jcond in alias.Joins) {
                        if (!first)
                            mBuf.Append(" and ");
                        first = false;
                        mBuf.Append('(');
                        var lhsField = DmoInfo.Get(jcond.LeftDmoClass).Fields[jcond.LeftProp];
                        AppendField(value.Item1, lhsField);
                        mBuf.Append(" = ");
                        var rhsField = DmoInfo.Get(jcond.RightDmoClass).Fields[jcond.RightProp];
                        AppendField(value.Item2, rhsField);
                        mBuf.Append(')');
                    }
                    if (alias.Joins.Length > 1)
                        mBuf.Append(')');
                }
            }
        }

        private void AppendOrderBy(DQueryDom dqueryDom) {
            if (!mIsSubUnion)
                dqueryDom.OrderBy.Accept(this);
        }

        private void AppendSelectClause(DQueryDom dqueryDom) {
            mBuf.NewLine("select ");
            mBuf.AppendIf(dqueryDom.Distinct, "distinct ");
            AppendTop(dqueryDom.Range);
            if (dqueryDom.Columns.Count == 0)
                mBuf.Append('*');
            else
                Join(dqueryDom.Columns, ", ");
        }

        private void AppendTop(SelectRange range) {
            // The range is normalized for SQL Server 2008 first. Only a range other than All adds
            // top (n), and n goes out as a variable rather than literal text.
            range = range.Normalize(DbProviderType.SqlClient, DbmsType.SqlServer2008);
            if (range != SelectRange.All) {
                mBuf.Append("top (");
                mBuf.AppendVariable(range.Length);
                mBuf.Append(") ");
            }
        }

        private void AppendHaving(DQConditionedDom having) {
            AppendConditionalDom(having, " having ");
        }

        private void AppendWhere(DQConditionedDom dom) {
            AppendConditionalDom(dom, " where ");
        }

        private void AppendConditionalDom(DQConditionedDom dom, string prefix) {
            // An empty condition list writes no clause at all. Otherwise the prefix is written,
            // and the positions before and after it are passed to RevertIfNotChanged once the
            // conditions have rendered.
            if (dom.Conditions.Count == 0)
                return;
            int pos = mBuf.SavePosition();
            mBuf.Append(prefix);
            int leftCountBefore = mBuf.SavePosition();
            dom.Accept(this);
            mBuf.RevertIfNotChanged(pos, leftCountBefore);
        }

        public void VisitFrom(DQFromDom dom) {
            mBuf.Append(" from ");
            dom.DmoSource.Accept(this);
        }

        /// <summary>
        /// Writes the mapped table name, followed by the SQL alias when the join manager assigned
        /// one.
        /// </summary>
        public void VisitDmoSource(DQDmoSource dmoSource) {
            string name = TranslateAlias(dmoSource.Alias);
            mBuf.AppendIdentify(dmoSource.Alias.DmoSource.MappedDBObject);
            if (name != null) {
                mBuf.AppendSpace();
                mBuf.AppendIdentify(name);
            }
        }

        public void VisitOrderBy(DQOrderBy orderBy) {
            if (orderBy.Expressions.Count != 0) {
                mBuf.Append(" order by ");
                Join(orderBy.Expressions, ", ");
            }
        }

        public void VisitOrderByExpression(IDQOrderByExpression expression) {
            expression.Expression.Accept(this);
            mBuf.AppendIf(expression.Desc, " desc");
        }

        public void VisitGroupBy(DQGroupBy groupBy) {
            if (groupBy.Expressions.Count != 0) {
                mBuf.Append(" group by ");
                Join(groupBy.Expressions, ", ");
            }
        }

        public void VisitUnionItem(DQUnionItem unionItem) {
            // An item with no select ends the union chain without output. Otherwise the branch is
            // built with isSubUnion set, so it writes no order by of its own.
            if (unionItem.Select != null) {
                mBuf.NewLine("union");
                mBuf.Append(UnionTypeToSql(unionItem.Type));
                DoBuild(unionItem.Select, true, this.mJoinMan, this.mBuf);
            }
        }

        private static string UnionTypeToSql(UnionType unionType) {
            switch (unionType) {
                case UnionType.All:
                    return " all";
                case UnionType.Default:
                    return "";
                default:
                    throw new ArgumentOutOfRangeException("unionType");
            }
        }

        public void VisitIsNull(DQIsNullCondition expression) {
            expression.Expression.Accept(this);
            mBuf.Append(expression.Not ? " is not null" : " is null");
        }

        public void VisitLike(DQLikeCondition like) {
            like.Expression.Accept(this);
            mBuf.AppendIf(like.Not, " not");
            mBuf.Append(" like ");
            like.PatternExpr.Accept(this);
        }

        public void VisitValueRef(DQValueRefExpression valueRef) {
            object value = valueRef.ConvertToDBValue();
            // A value that converts to DBNull is written as the keyword null. Any other value goes
            // out as a variable.
            if (value == DBNull.Value) {
                mBuf.Append("null");
            }
            else {
                mBuf.AppendVariable(value);
            }
        }

        public void VisitNot(DQNotCondition expression) {
            mBuf.Append("not ");
            expression.Expression.Accept(this);
        }

        public void VisitNullIfZero(DQNullIfZeroFunction expression) {
            mBuf.Append("nullif(");
            expression.Inner.Accept(this);
            mBuf.Append(", 0)");
        }

        public void VisitSubStr(DQSubStrFunction expression) {
            mBuf.Append("substring(");
            expression.Inner.Accept(this);
            mBuf.Append(", ");
            expression.Start.Accept(this);
            mBuf.Append(", ");
            expression.Len.Accept(this);
            mBuf.Append(")");
        }

        public void VisitAggregateFunction(OneArgFunctionExpression expression) {
            mBuf.Append(expression.Func);
            mBuf.Append('(');
            expression.Inner.Accept(this);
            mBuf.Append(')');
        }

        public void VisitJoinDmoSource(DQJoinDmoSource dmoSource) {
            dmoSource.First.Accept(this);
            AppendJoinType(dmoSource.Type);
            mBuf.Append(" join ");
            dmoSource.Second.Accept(this);
            mBuf.Append(" on ");
            dmoSource.Condition.Accept(this);
        }

        private void AppendJoinType(JoinType type) {
            mBuf.Append(JoinTypeToSql(type));
        }

        private static string JoinTypeToSql(JoinType type) {
            switch (type) {
                case JoinType.Full:
                    return " full outer";
                case JoinType.Inner:
                    return string.Empty;
                case JoinType.Left:
                    return " left outer";
                case JoinType.Right:
                    return " right outer";
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        public void VisitSelectColumn(IDQSelectColumn column) {
            column.Expression.Accept(this);
            AppendColumnAlias(column);
        }

        private void AppendColumnAlias(IDQSelectColumn column) {
            // Reads mPrompt from the concrete DQSelectColumnImpl, so any other IDQSelectColumn
            // implementation makes this cast throw InvalidCastException.
            if (((DQSelectColumnImpl)column).mPrompt != null) {
                mBuf.AppendSpace();
                mBuf.AppendConstValue(column.Prompt);
            }
        }

        public void VisitFieldRef(DQFieldRefExpression expression) {
            JoinAlias alias = expression.Alias;
            string dbAlias = TranslateAlias(alias);
            // The field is looked up on the DMO bound to this SQL alias. Reference fields are
            // followed to the column they point to, and other fields are qualified by the alias.
            var field = mJoinMan.FindByAlias(dbAlias).Fields[expression.Field];
            if (IsReferenceField(field)) {
                VisitReferenceField(expression);
            }
            else {
                AppendField(alias, field);
            }
        }

        /// <summary>
        /// Follows a chain of reference fields. Each hop builds a JoinAlias for the referenced DMO
        /// and asks the join manager for that hop's SQL alias from the current referer. It then
        /// moves to the referenced property, and the plain field finally reached is qualified with
        /// the last hop's alias. For example, A.x referring to B.y, which refers to C.z, yields C's
        /// alias plus the z column.
        /// </summary>
        private void VisitReferenceField(DQFieldRefExpression expression) {
            JoinAlias alias = expression.Alias;
            var dbAlias = TranslateAlias(alias);
            IDmoFieldInfo field = mJoinMan.FindByAlias(dbAlias).Fields[expression.Field];
            var referer = mJoinMan.Normalize(alias);
            var oldDbAlias = dbAlias;
            while (IsReferenceField(field)) {
                var queryAttribute = ((ReferenceToAttribute)field.FieldMapAttr);
                var info = DmoInfo.Get(queryAttribute.RefDmoClass);
                alias = new JoinAlias(info, field.GetJoinAttrs());
                oldDbAlias = mJoinMan.GetDbAlias2(referer, alias).Item2;
                referer = alias;
                field = info.Fields[queryAttribute.RefProperty];
            }
            AppendField(oldDbAlias, field);
        }

        internal static bool IsReferenceField(IDmoFieldInfo field) {
            return field.Kind == DmoFieldKind.reference;
        }

        private void AppendField(string dbAlias, IDmoFieldInfo field) {
            if (dbAlias != null) {
                mBuf.AppendIdentify(dbAlias);
                mBuf.Append('.');
            }
            mBuf.AppendIdentify(GetColumnName(field));
        }

        /// <summary>
        /// This overload writes the qualifier through VisitAlias, which may write nothing. The
        /// string overload above qualifies only when dbAlias is not null.
        /// </summary>
        private void AppendField(JoinAlias alias, IDmoFieldInfo field) {
            alias.Accept(this);
            mBuf.AppendIdentify(GetColumnName(field));
        }

        private static string GetColumnName(IDmoFieldInfo field) {
            // Building against empty join data yields only the bare column name; the alias is
            // written separately by the callers.
            ColumnRef columnRef = field.FieldSqlCreator.BuildExpression(JoinManager.Empty, JoinAlias.Empty,
                                                                        JoinAlias.Empty);
            return columnRef.Column;
        }

        public void VisitSnippet(DQSnippetExpression expression) {
            mBuf.Append(expression.Snippet);
        }

        public void VisitWeekday(WeekdayFuncExpression expression) {
            mBuf.Append("datepart(weekday, ");
            expression.Inner.Accept(this);
            mBuf.Append(')');
        }

        public void VisitWeekdayName(WeekdayNameFuncExpression expression) {
            mBuf.Append("datename(weekday, ");
            expression.Inner.Accept(this);
            mBuf.Append(')');
        }

        public void VisitBetweenAnd(DQBetweenCondition expression) {
            expression.Expression.Accept(this);
            mBuf.AppendIf(expression.Not, " not");
            mBuf.Append(" between ");
            expression.Low.Accept(this);
            mBuf.Append(" and ");
            expression.High.Accept(this);
        }

        public void VisitUpdate(DQUpdateDom update) {
            mBuf.NewLine("update ");
            JoinAlias alias = update.From.RootSource.Alias;
            string dbAlias = TranslateAlias(alias);
            // The update target is the SQL alias when one exists, else the table name.
            mBuf.AppendIdentify(dbAlias ?? alias.DmoSource.MappedDBObject);
            mBuf.Append(" set ");
            Join(update.Columns, ", ");
            // A from clause is written only for a joined source, since a single table is already
            // named after update.
            if (update.From.DmoSource is DQJoinDmoSource) {
                update.From.Accept(this);
            }
            AppendWhere(update.Where);
        }

        public void VisitUpdateColumn(DQUpdateColumn updateColumn) {
            updateColumn.Prop.Accept(this);
            mBuf.Append(" = ");
            updateColumn.Value.Accept(this);
        }

        public void VisitCTEItem(DQCTEItem cteitem) {
            var tableMapping = DmoInfo.Get(cteitem.QueryTableType);
            mBuf.AppendIdentify(tableMapping.MappedDBObject);
            mBuf.Append(" (");
            mBuf.Join(cteitem.PropertyNames, mBuf.AppendIdentify);
            mBuf.Append(") as (");
            // The CTE query gets no outer join manager, so it does not share the aliases of the
            // enclosing statement. Its text lands inside as ( ... ).
            DoBuild(cteitem.Query.Query, false, null, this.mBuf);
            mBuf.Append(')');
        }

        public void VisitCTEDef(DQCTEDef cteDef) {
            if (cteDef.Items.Count != 0) {
                mBuf.NewLine("with ");
                // Items are separated by a newline and a comma; with no items nothing, not even
                // with, is written.
                Join(cteDef.Items, "\n, ");
            }
        }

        public void VisitCompoundStatement(DQCompoundStatement statements) {
            foreach (IDQStatement statement in statements.Statements) {
                statement.Accept(this);
            }
        }

        public void VisitConstValue(DQConstValueExpression value) {
            // Unlike VisitValueRef, the converted value goes to AppendConstValue and DBNull gets
            // no separate handling here.
            mBuf.AppendConstValue(value.ConvertToDBValue());
        }

        public void VisitInsertSelect(DQInsertSelectDom insertSelect) {
            mBuf.NewLine("insert ");
            var dmo = DmoInfo.Get(insertSelect.DmoClass);
            mBuf.AppendIdentify(dmo.MappedDBObject);
            mBuf.Append(" (");
            mBuf.Join(insertSelect.Columns, mBuf.AppendIdentify);
            mBuf.Append(")");
            // The select source is built with its own join manager and appended straight after the
            // column list, sharing this buffer.
            DoBuild(insertSelect.Select, false, null, this.mBuf);
        }

        public void VisitSnippetStatement(DQSnippetStatement snippetStatement) {
            mBuf.NewLine(snippetStatement.Sql);
        }

        private void Join(IEnumerable<IDQueryDom> items, string sep = ", ") {
            mBuf.Join(items, x => x.Accept(this), sep);
        }

        private string TranslateAlias(JoinAlias alias) {
            return this.mJoinMan[alias];
        }

        public void VisitExists(DQExistsCondition exists) {
            mBuf.Append("exists ");
            exists.SubQuery.Accept(this);
        }

        public void VisitDelete(DQDeleteDom delete) {
            mBuf.NewLine("delete");
            delete.From.Accept(this);
            
            // Implicit joins are written after the from clause, so where conditions on reference
            // fields can use the joined tables.
            AppendImplictJoins();
            AppendWhere(delete.Where);
        }

        public void VisitInsert(DQInsertDom insert) {
            mBuf.NewLine("insert into ");
            mBuf.AppendIdentify(insert.DmoInfo.MappedDBObject);
            mBuf.Append(" (");
            Join(insert.Columns.Select(x => x.Prop), ", ");
            mBuf.Append(") values (");
            Join(insert.Columns.Select(x => x.Value), ", ");
            mBuf.Append(')');
        }

        public void VisitParameter(DQParameterExpression param) {
            // Writes a parameter slot of the declared type; no value is attached here.
            mBuf.AppendParameter(param.Type);
        }
    }
}
