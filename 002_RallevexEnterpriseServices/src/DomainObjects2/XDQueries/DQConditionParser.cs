/*
 * Turns an XML condition element into an IDQExpression by dispatching on the element name to a
 * handler that reads its start tag, parses its children with this parser or DQExpressionParser,
 * and moves past its end tag. Each handler leaves the reader after the element it started on,
 * which lets And and Or loop over sibling conditions. A null result means the condition is
 * dropped: filtered elements, absent parameters and empty groups give null, and the Not, compare,
 * Like and group handlers pass that null upward instead of building a condition.
 */
using System;
using System.Collections;
using System.Xml;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.XDQueries
{
    static class DQConditionParser
    {
        #region public static Parse
        public static IDQExpression  Parse( ParseContext context )
        {
            XmlReader reader = context.Reader;
            PCheck.Assert(reader.NodeType == XmlNodeType.Element);
            // When Helper.FilterIfdefs returns true the element yields null, and callers such as
            // ParseGroup simply leave it out.
            if (Helper.FilterIfdefs(context))
                return null;
            switch (reader.LocalName)
            {
            case "EQ":
                return ParseCompare( context, SqlBinaryOperatorType.Equal);
            case "InEQ":
                return ParseCompare( context, SqlBinaryOperatorType.InEqual );
            case "GreaterThan":
                return ParseCompare( context, SqlBinaryOperatorType.GreaterThan );
            case "GreaterThanOrEqual":
                return ParseCompare( context, SqlBinaryOperatorType.GreaterThanOrEqual );
            case "LessThan":
                return ParseCompare( context, SqlBinaryOperatorType.LessThan );
            case "LessThanOrEqual":
                return ParseCompare( context, SqlBinaryOperatorType.LessThanOrEqual );
            case "Like":
                return doLikeParse(context, false);
            case "NotLike":
                return doLikeParse(context, true);
            case "And":
                return ParseGroup(context, SqlConditionGroupOperator.And);
            case "Or":
                return ParseGroup(context, SqlConditionGroupOperator.Or);
            case "Not":
                return ParseNot(context);
            case "Contains":
                return ParseContains(context);
            case "QBEIn":
                return doParseQBEIn( context, false );
            case "NotQBEIn":
                return doParseQBEIn( context, true );
            case "InSubQuery":
                return doParseInSubQuery(context, false);
            case "NotInSubQuery":
                return doParseInSubQuery(context, true);
            case "IsNull":
                return doParseIsNull(context, false);
            case "IsNotNull":
                return doParseIsNull(context, true);
            case "Dql":
                return doParseDql(context);
            case "Dom":
                return doParseDom(context);
            default:
                // Building the message with ReadOuterXml consumes the unknown element before the
                // exception is thrown.
                throw new ApplicationException(
                    string.Format( "'{0}'不是条件标记，相关xml: {1}",
                        reader.LocalName, reader.ReadOuterXml()));
            }
        }

        /// <summary>
        /// Replaces the element with a ready-made expression passed as a parameter. The element has
        /// no children to read, so it is skipped whole before the lookup. An absent parameter drops
        /// the condition; a parameter of another type fails PCheck.IsNotNull.
        /// </summary>
        private static IDQExpression doParseDom(ParseContext context)
        {
            string paramName = context.Reader[ "paramName" ];
            context.Reader.Skip();
            object obj;
            if (context.Parameters.TryGetValue(paramName, out obj))
            {
                IDQExpression expr = obj as IDQExpression;
                PCheck.IsNotNull(expr, "给Dom节点传入的参数'{0}'，不是期望的IDQExpression类型", paramName);
                return expr;
            }
            else
            {
                return null;
            }
        }

        private static IDQExpression  doParseDql(ParseContext context)
        {
            // ReadElementContentAsString reads the text and moves past the end tag, so no Skip
            // follows; the text is parsed as Dql with the same parameters.
            string dql = context.Reader.ReadElementContentAsString();
            IDQExpression expr = new DqlParser( dql, context.Parameters ).ParseExpression();
            if (expr == null)
                return null;
            else
                return expr;
        }

        /// <summary>
        /// Expects one child expression; the Skip after it consumes the end tag.
        /// </summary>
        private static IDQExpression  doParseIsNull(ParseContext context, bool @not)
        {
            XmlReader reader = context.Reader;
            reader.ReadStartElement();
            IDQExpression expr = DQExpressionParser.Parse( context );
            reader.Skip();
            return @not
                ? DQCondition.IsNotNull( expr )
                : DQCondition.IsNull( expr );
        }

        private static IDQExpression  doParseInSubQuery(ParseContext context, bool @not)
        {
            XmlReader reader = context.Reader;
            reader.ReadStartElement();
            IDQExpression expr = DQExpressionParser.Parse( context );
            // The second child is a whole query, parsed from the same reader, and the first
            // child's expression is tested for membership in it.
            DQueryDom query = XDQuery.Parse(reader);
            reader.Skip();
            return @not
                ? DQCondition.NotInSubQuery( expr, query )
                : DQCondition.InSubQuery( expr, query );
        }

        /// <summary>
        /// The second child must be a QBE element, which GetQBEValue asserts. Its parameter is cast
        /// to IList and each item becomes a value expression, so a list holding 1 and 2 gives a
        /// DQInListCondition over two value expressions.
        /// </summary>
        private static IDQExpression  doParseQBEIn(ParseContext context, bool @not)
        {
            XmlReader reader = context.Reader;
            reader.ReadStartElement();
            IDQExpression expr = DQExpressionParser.Parse( context );
            IList valueList = (IList)DQExpressionParser.GetQBEValue(context);
            // Skip runs before the null check so the end tag is consumed even when the condition
            // is dropped for a missing parameter; an empty list still gives a condition with no
            // values.
            reader.Skip();
            if (valueList == null)
                return null;
            IDQExpression[] tmp = new IDQExpression[ valueList.Count ];
            for (int i = 0; i < tmp.Length; ++i)
                tmp[i] = DQExpression.Value( valueList[i] );
            return new DQInListCondition( @not, expr, tmp );
        }

        private static IDQExpression  ParseNot(ParseContext context)
        {
            XmlReader reader = context.Reader;
            reader.ReadStartElement();
            IDQExpression expr = Parse( context );
            reader.Skip();
            // A dropped inner condition drops the Not too, rather than producing a NOT of nothing.
            if (expr == null)
                return null;
            else
                return DQCondition.Not( expr );
        }

        private static IDQExpression  ParseGroup(ParseContext context,
            SqlConditionGroupOperator @operator )
        {
            XmlReader reader = context.Reader;
            DQGroupCondition result = new DQGroupCondition( @operator );
            reader.ReadStartElement();
            // Children are parsed until the group's end tag; each must be an element, since Parse
            // asserts that.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                IDQExpression cond = Parse( context );
                if (cond != null)
                    result.Conditions.Add( cond );
            }
            reader.Skip();
            // An And or Or whose children were all dropped returns null, so an enclosing group
            // drops it as well.
            if (result.Conditions.Count == 0)
                return null;
            else
                return result;
        }

        /// <summary>
        /// Reads the two children shared by Like, NotLike and Contains: the tested expression, then
        /// the pattern, which must be null or a DQValueRefExpression or the cast throws. Returns
        /// false when either is null, for example a QBE pattern with no parameter; otherwise the
        /// pattern's value is cast to string.
        /// </summary>
        private static bool doLikeParse(ParseContext context, out IDQExpression expr, out string example)
        {
            XmlReader reader = context.Reader;
            reader.ReadStartElement();
            expr = DQExpressionParser.Parse( context );
            DQValueRefExpression valueRef = (DQValueRefExpression)DQExpressionParser.Parse(context);
            reader.Skip();
            if (expr == null || valueRef == null)
            {
                example = null;
                return false;
            }
            example = (string)valueRef.Value;
            return true;
        }

        /// <summary>
        /// The pattern is split on spaces. "ab cd" becomes an OR of LIKE 'ab' and LIKE 'cd', and a
        /// single word becomes one LIKE. NotLike ANDs its NOT LIKEs, so it excludes every word. A
        /// pattern made only of spaces gives an empty group.
        /// </summary>
        private static IDQExpression  doLikeParse(ParseContext context, bool @not )
        {
            IDQExpression expr;
            string example;
            if (doLikeParse( context, out expr, out example ))
            {
                string[] tmp = example.Split( new char[] { ' ' },
                    StringSplitOptions.RemoveEmptyEntries );
                if (tmp.Length == 1)
                    return new DQLikeCondition( expr, tmp[0], @not, false );
                else
                {
                    DQGroupCondition group = new DQGroupCondition( @not ? SqlConditionGroupOperator.And : SqlConditionGroupOperator.Or );
                    foreach (string item in tmp)
                        group.Conditions.Add( new DQLikeCondition( expr, item, @not, false ) );
                    return group;
                }
            }
            else
                return null;
        }

        /// <summary>
        /// Uses the same splitting as Like, but wraps each word in '%' so it matches anywhere: "ab
        /// cd" gives LIKE '%ab%' OR LIKE '%cd%'. Only the positive form is built, and a pattern of
        /// spaces alone gives an empty Or group.
        /// </summary>
        private static IDQExpression ParseContains(ParseContext context)
        {
            IDQExpression expr;
            string example;
            if (doLikeParse(context, out expr, out example))
            {
                string[] tmp = example.Split(new char[] { ' ' },
                    StringSplitOptions.RemoveEmptyEntries);
                if (tmp.Length == 1)
                    return new DQLikeCondition(expr, "%" + tmp[0] + "%", false, false);
                else
                {
                    DQGroupCondition orGroup = new DQGroupCondition(SqlConditionGroupOperator.Or);
                    foreach (string item in tmp)
                        orGroup.Conditions.Add(new DQLikeCondition(expr, "%" + item + "%", false, false));
                    return orGroup;
                }
            }
            else
                return null;
        }

        /// <summary>
        /// Reads two child expressions in order, left then right, so a GreaterThan holding a Field
        /// and then an Int32 reads field &gt; value. If either side is null, for example an absent
        /// QBE parameter, the comparison is dropped.
        /// </summary>
        private static IDQExpression ParseCompare(ParseContext context, SqlBinaryOperatorType @operator)
        {
            XmlReader reader = context.Reader;
            reader.ReadStartElement();
            IDQExpression left = DQExpressionParser.Parse( context );
            IDQExpression right = DQExpressionParser.Parse( context );
            reader.Skip();
            if (left == null || right == null)
                return null;
            return new BinaryOperationExpression( left, @operator, right );
        }
        #endregion public static Parse
    }
}
