/*
 * Collects the table aliases of one statement in a single pass before the SQL is written.
 * BuildJoinMan binds the old join path and walks the statement with this visitor. It then decides
 * whether the root needs an alias, names all aliases and, last, adds the reference-field join
 * chains. Sources are recorded through VisitFrom, VisitDmoSource and VisitInsert, aliases with
 * joins through VisitAlias, and every field reference in mFieldRefs. Two flags note whether the
 * statement is a select and whether it contains a subquery. Naming must come before the reference
 * joins, because each join asks for its referer's database alias.
 */
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    /// <summary>
    /// Walks one statement before DQuerySqlVisitor writes it and fills its JoinManager2: the
    /// sources, the aliases with join conditions and the joins of reference fields. Subqueries,
    /// union members and common table expressions are written with managers of their own, so it
    /// does not descend into them.
    /// </summary>
    internal sealed class DQuerySqlJoinVisitor : IDQueryDomVisitor
    {
        private readonly JoinManager2 mJoinMan;
        /// <summary>
        /// This holds every field reference met during the walk, duplicates included; BuildJoinMan
        /// keeps only those that point to reference fields.
        /// </summary>
        private readonly List<DQFieldRefExpression> mFieldRefs = new List<DQFieldRefExpression>();
        /// <summary>
        /// Set only by VisitDQueryDom, so an UPDATE, DELETE or INSERT leaves it false and the
        /// subquery and outer tests of aliasRoot don't apply to them.
        /// </summary>
        private bool mIsSelect;
        /// <summary>
        /// Set on meeting a SubQueryExpression, whose own parts are not walked.
        /// </summary>
        private bool mHasSubQuery;

        private DQuerySqlJoinVisitor(JoinManager2 joinMan)
        {
            mJoinMan = joinMan;
        }

        /// <summary>
        /// outer is the manager of the enclosing statement, or null at the top level; the new
        /// manager falls back to it for names it does not know and continues its generated
        /// numbering.
        /// </summary>
        public static JoinManager2 BuildJoinMan(IDQStatement stmt, JoinManager2 outer)
        {
            // Binds the fields of the old join path, which gives DQFieldRefExpression its type.
            stmt.BuildJoin();

            var joinMan = new JoinManager2(outer);
            var visitor = new DQuerySqlJoinVisitor(joinMan);
            stmt.Accept(visitor);

            // Each field is looked up in the Dmo class behind its alias, which may belong to an
            // outer statement; an alias that neither manager knows throws.
            var referenceFields = visitor.mFieldRefs.FindAll(
                x => DQuerySqlVisitor.IsReferenceField(joinMan.FindDmoInfo(x.Alias).Fields[x.Field]));

            // The root is aliased when its columns could be mistaken for another table's; an
            // UPDATE or DELETE of a single table names it without an alias.
            bool aliasRoot = joinMan.SourceCount > 1 || joinMan.mJoinAlias.Count > joinMan.SourceCount
                             || referenceFields.Count != 0
                             || visitor.mIsSelect && (outer != null || visitor.mHasSubQuery);
            // For example, a top-level SELECT from one class with no joins, no reference fields
            // and no subquery gives aliasRoot false, so the root is written bare. The same select
            // used as a subquery, with outer set, gets a generated _t name that continues the
            // outer count.
            joinMan.NameAliases(aliasRoot);

            // This runs after naming, so the _t names of reference joins follow those already
            // given to sources and implicit aliases.
            foreach (DQFieldRefExpression fieldRef in referenceFields)
                AddReferenceJoins(joinMan, fieldRef);

            return joinMan;
        }

        /// <summary>
        /// Adds the joins that DQuerySqlVisitor.VisitReferenceField follows for this field, so they
        /// are written after FROM before any column refers to them.
        /// </summary>
        private static void AddReferenceJoins(JoinManager2 joinMan, DQFieldRefExpression fieldRef)
        {
            // Normalize maps, for example, JoinAlias.Empty to the registered root, so the same
            // referer gives the same join key however the field names it.
            JoinAlias referer = joinMan.Normalize(fieldRef.Alias);
            IDmoFieldInfo field = joinMan.FindDmoInfo(fieldRef.Alias).Fields[fieldRef.Field];
            // The loop follows the chain hop by hop, since a reference field leads to a field of
            // another class that may be a reference again. For example, if A.x refers to B.y and
            // B.y refers to C.z, it adds the join A to B, then B to C, and stops at C.z.
            while (DQuerySqlVisitor.IsReferenceField(field))
            {
                var refAttr = (ReferenceToAttribute)field.FieldMapAttr;
                DmoInfo info = DmoInfo.Get(refAttr.RefDmoClass);
                // The joined alias is built from the referenced class and the field's join
                // attributes, and it becomes the referer of the next hop.
                JoinAlias alias = new JoinAlias(info, field.GetJoinAttrs());
                // GetDbAlias2 adds a join only the first time it sees its (referer, alias) key.
                joinMan.GetDbAlias2(referer, alias);
                referer = alias;
                field = info.Fields[refAttr.RefProperty];
            }
        }

        private void AcceptAll(IEnumerable<IDQueryDom> items)
        {
            foreach (IDQueryDom item in items)
                item.Accept(this);
        }

        public void VisitLenFunction(DQLenFunction expression)
        {
            expression.Inner.Accept(this);
        }

        public void VisitLiteral(DQLiteralExpression expression)
        {
        }

        public void VisitBinaryOperation(BinaryOperationExpression expression)
        {
            expression.Left.Accept(this);
            expression.Right.Accept(this);
        }

        public void VisitCount(CountExpression expression)
        {
            // COUNT may have no inner expression, and then there is no field to collect.
            if (expression.InnerExpr != null)
                expression.InnerExpr.Accept(this);
        }

        public void VisitDQDateDiffFunction(DQDateDiffFunction expression)
        {
            expression.Left.Accept(this);
            expression.Right.Accept(this);
        }

        public void VisitAlias(JoinAlias alias)
        {
            // Only aliases that carry join conditions become implicit aliases; a plain alias is
            // resolved later against the sources.
            if (alias.Joins.Length != 0)
                mJoinMan.AddImplictAlias(alias);
        }

        public void VisitCase(DQCaseExpression expression)
        {
            // CaseExpr may be null; the branch list is walked either way.
            if (expression.CaseExpr != null)
                expression.CaseExpr.Accept(this);
            AcceptAll(expression.Expressions);
        }

        public void VisitDateToChar(DQDateToCharFunction expression)
        {
            expression.Expr.Accept(this);
        }

        public void VisitGroupCondition(DQGroupCondition expression)
        {
            AcceptAll(expression.Conditions);
        }

        public void VisitIfNull(DQIfNullFunction expression)
        {
            expression.Left.Accept(this);
            expression.Right.Accept(this);
        }

        public void VisitInList(DQInListCondition expression)
        {
            expression.Expression.Accept(this);
            AcceptAll(expression.List);
        }

        public void VisitInSubQuery(DQInSubQueryCondtion expression)
        {
            expression.Expression.Accept(this);
            expression.SubQuery.Accept(this);
        }

        public void VisitSubQuery(SubQueryExpression expression)
        {
            // This only records that a subquery exists, since it is written with a manager of its
            // own. Its presence forces the root of a select to be aliased.
            mHasSubQuery = true;
        }

        public void VisitDQueryDom(DQueryDom dqueryDom)
        {
            // The statement is marked as a select before its parts are walked. FROM goes first so
            // that sources precede implicit aliases in mJoinAlias, as NameAliases expects.
            mIsSelect = true;
            dqueryDom.From.Accept(this);
            AcceptAll(dqueryDom.Columns);
            dqueryDom.Where.Accept(this);
            dqueryDom.GroupBy.Accept(this);
            dqueryDom.Having.Accept(this);
            dqueryDom.OrderBy.Accept(this);
        }

        public void VisitFrom(DQFromDom dom)
        {
            // The root goes first, whatever the order of the joins.
            mJoinMan.AddSource(dom.RootSource.Alias);
            // AddSource skips aliases already listed, so meeting the root again inside DmoSource
            // does not add it twice.
            dom.DmoSource.Accept(this);
        }

        public void VisitDmoSource(DQDmoSource dmoSource)
        {
            mJoinMan.AddSource(dmoSource.Alias);
        }

        public void VisitOrderBy(DQOrderBy orderBy)
        {
            AcceptAll(orderBy.Expressions);
        }

        public void VisitOrderByExpression(IDQOrderByExpression expression)
        {
            expression.Expression.Accept(this);
        }

        public void VisitGroupBy(DQGroupBy groupBy)
        {
            AcceptAll(groupBy.Expressions);
        }

        public void VisitUnionItem(DQUnionItem unionItem)
        {
        }

        public void VisitIsNull(DQIsNullCondition expression)
        {
            expression.Expression.Accept(this);
        }

        public void VisitLike(DQLikeCondition like)
        {
            like.Expression.Accept(this);
            like.PatternExpr.Accept(this);
        }

        public void VisitValueRef(DQValueRefExpression valueRef)
        {
        }

        public void VisitNot(DQNotCondition expression)
        {
            expression.Expression.Accept(this);
        }

        public void VisitNullIfZero(DQNullIfZeroFunction expression)
        {
            expression.Inner.Accept(this);
        }

        public void VisitSubStr(DQSubStrFunction expression)
        {
            expression.Inner.Accept(this);
            expression.Start.Accept(this);
            expression.Len.Accept(this);
        }

        public void VisitAggregateFunction(OneArgFunctionExpression expression)
        {
            expression.Inner.Accept(this);
        }

        public void VisitJoinDmoSource(DQJoinDmoSource dmoSource)
        {
            dmoSource.First.Accept(this);
            dmoSource.Second.Accept(this);
            // The join condition may refer to both sides, so it is walked after both sources are
            // registered.
            dmoSource.Condition.Accept(this);
        }

        public void VisitSelectColumn(IDQSelectColumn column)
        {
            column.Expression.Accept(this);
        }

        public void VisitFieldRef(DQFieldRefExpression expression)
        {
            expression.Alias.Accept(this);
            // The alias is visited as well, so a field read through an alias with joins also
            // registers that alias.
            mFieldRefs.Add(expression);
        }

        public void VisitSnippet(DQSnippetExpression expression)
        {
        }

        public void VisitWeekday(WeekdayFuncExpression expression)
        {
            expression.Inner.Accept(this);
        }

        public void VisitWeekdayName(WeekdayNameFuncExpression expression)
        {
            expression.Inner.Accept(this);
        }

        public void VisitBetweenAnd(DQBetweenCondition expression)
        {
            expression.Expression.Accept(this);
            expression.Low.Accept(this);
            expression.High.Accept(this);
        }

        public void VisitUpdate(DQUpdateDom update)
        {
            // The target table is registered through FROM first; the assigned columns and WHERE
            // may then add implicit aliases.
            update.From.Accept(this);
            AcceptAll(update.Columns);
            update.Where.Accept(this);
        }

        public void VisitUpdateColumn(DQUpdateColumn updateColumn)
        {
            // Both the assigned field and the value are walked, so either can add aliases or field
            // references.
            updateColumn.Prop.Accept(this);
            updateColumn.Value.Accept(this);
        }

        public void VisitCTEItem(DQCTEItem cteitem)
        {
        }

        public void VisitCTEDef(DQCTEDef cteDef)
        {
        }

        public void VisitCompoundStatement(DQCompoundStatement statements)
        {
            AcceptAll(statements.Statements);
        }

        public void VisitConstValue(DQConstValueExpression value)
        {
        }

        public void VisitInsertSelect(DQInsertSelectDom insertSelect)
        {
        }

        public void VisitSnippetStatement(DQSnippetStatement snippetStatement)
        {
        }

        public void VisitExists(DQExistsCondition exists)
        {
            // Only the subquery is visited, because EXISTS has no operand of its own.
            exists.SubQuery.Accept(this);
        }

        public void VisitDelete(DQDeleteDom delete)
        {
            delete.From.Accept(this);
            delete.Where.Accept(this);
        }

        public void VisitInsert(DQInsertDom insert)
        {
            // An INSERT has no FROM part, so its table is registered here as the only source. With
            // no joins or reference fields it stays unaliased, because mIsSelect is false.
            mJoinMan.AddSource(new JoinAlias(insert.DmoInfo));
            AcceptAll(insert.Columns);
        }

        public void VisitParameter(DQParameterExpression param)
        {
        }
    }
}
