/*
 * A visitor over the DQuery tree, with one method per node kind. It covers expressions, functions
 * and conditions; query parts such as from, join sources, order by and group by; whole queries;
 * and statements such as update, insert, delete, CTEs and compound statements. Nodes reach it
 * through IDQueryDom.Accept, which takes this visitor. Adding a method here forces every
 * implementing visitor to add it too.
 */
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery {
    public interface IDQueryDomVisitor {      

        void VisitLenFunction(DQLenFunction expression);
        void VisitLiteral(DQLiteralExpression expression);
        void VisitBinaryOperation(BinaryOperationExpression expression);
        void VisitCount(CountExpression expression);
        void VisitDQDateDiffFunction(DQDateDiffFunction expression);
        void VisitAlias(JoinAlias alias);
        void VisitCase(DQCaseExpression expression);
        void VisitDateToChar(DQDateToCharFunction expression);
        void VisitGroupCondition(DQGroupCondition expression);
        void VisitIfNull(DQIfNullFunction expression);
        void VisitInList(DQInListCondition expression);
        void VisitInSubQuery(DQInSubQueryCondtion expression);
        void VisitSubQuery(SubQueryExpression expression);
        void VisitDQueryDom(DQueryDom dqueryDom);
        void VisitFrom(DQFromDom dom);
        void VisitDmoSource(DQDmoSource dmoSource);
        void VisitOrderBy(DQOrderBy orderBy);
        /// <summary>
        /// Order-by items arrive as the IDQOrderByExpression interface, while the clause itself
        /// arrives as the concrete DQOrderBy.
        /// </summary>
        void VisitOrderByExpression(IDQOrderByExpression expression);
        void VisitGroupBy(DQGroupBy groupBy);
        void VisitUnionItem(DQUnionItem unionItem);
        void VisitIsNull(DQIsNullCondition expression);
        void VisitLike(DQLikeCondition like);
        void VisitValueRef(DQValueRefExpression valueRef);
        void VisitNot(DQNotCondition expression);
        void VisitNullIfZero(DQNullIfZeroFunction expression);
        void VisitSubStr(DQSubStrFunction expression);
        /// <summary>
        /// One method serves every aggregate built on OneArgFunctionExpression.
        /// </summary>
        void VisitAggregateFunction(OneArgFunctionExpression expression);
        void VisitJoinDmoSource(DQJoinDmoSource dmoSource);
        /// <summary>
        /// Select columns also arrive as an interface, IDQSelectColumn, rather than a concrete
        /// class.
        /// </summary>
        void VisitSelectColumn(IDQSelectColumn column);
        void VisitFieldRef(DQFieldRefExpression expression);
        void VisitSnippet(DQSnippetExpression expression);
        void VisitWeekday(WeekdayFuncExpression expression);
        void VisitWeekdayName(WeekdayNameFuncExpression expression);
        void VisitBetweenAnd(DQBetweenCondition expression);
        /// <summary>
        /// The methods from here down take statement-level nodes: update, CTEs, compound
        /// statements, insert and delete.
        /// </summary>
        void VisitUpdate(DQUpdateDom update);
        void VisitUpdateColumn(DQUpdateColumn updateColumn);
        void VisitCTEItem(DQCTEItem cteitem);
        void VisitCTEDef(DQCTEDef cteDef);
        void VisitCompoundStatement(DQCompoundStatement statements);
        void VisitConstValue(DQConstValueExpression value);
        void VisitInsertSelect(DQInsertSelectDom insertSelect);
        void VisitSnippetStatement(DQSnippetStatement snippetStatement);
        void VisitExists(DQExistsCondition exists);
        void VisitDelete(DQDeleteDom delete);
        void VisitInsert(DQInsertDom insert);

        void VisitParameter(DQParameterExpression param);
    }
}
