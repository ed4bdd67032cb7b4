/*
 * Builds the From part of a query from XML: one DmoClass element, or a Join whose left side may
 * itself be a Join and whose right side is a DmoClass, followed by a Condition element for the
 * join. Joins therefore nest only on the left, as in (A join B) join C.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.EnterpriseServices.SqlDoms;
using System;
using System.Xml;

namespace Rallevex.EnterpriseServices.DomainObjects2.XDQueries
{
    static class DQFromDomParser
    {
        public static DQFromDom Parse(ParseContext context)
        {
            XmlReader reader = context.Reader;
            Helper.ReadXDQueryStartElement(reader, "From");
            DQFromDom dom = new DQFromDom(ParseIDmoSource(context));
            reader.Skip();
            return dom;
        }

        private static IDQDmoSource ParseIDmoSource(ParseContext context)
        {
            XmlReader reader = context.Reader;
            switch (reader.LocalName)
            {
            case "DmoClass":
                return ParseDmoSource(context);
            case "Join":
                return ParseJoinDmoSource(context);
            }
            throw new ApplicationException(
                string.Format("不认识的标记'{0}'，相关Xml: {1}",
                    reader.LocalName, reader.ReadOuterXml()));
        }

        private static IDQDmoSource ParseJoinDmoSource(ParseContext context)
        {
            // The child order is fixed: left source, right DmoClass, then Condition.
            // ParseDmoSource does not check the right element's name.
            JoinType type = ParseJoinType(context);
            IDQDmoSource left = ParseIDmoSource(context);
            DQDmoSource right = ParseDmoSource(context);
            IDQExpression on = ParseCondition(context);
            context.Reader.Skip();
            return new DQJoinDmoSource(type, left, right, on);
        }

        /// <summary>
        /// The first attribute, whatever its name, is parsed case-sensitively as a JoinType name,
        /// and Read then moves onto the first child. With no attributes the join is Inner.
        /// </summary>
        private static JoinType ParseJoinType(ParseContext context)
        {
            XmlReader reader = context.Reader;
            if (reader.MoveToFirstAttribute())
            {
                JoinType type = (JoinType)Enum.Parse(typeof(JoinType), reader.Value, false);
                reader.Read();
                return type;
            }
            else
            {
                reader.ReadStartElement();
                return JoinType.Inner;
            }
        }

        private static IDQExpression ParseCondition(ParseContext context)
        {
            XmlReader reader = context.Reader;
            Helper.ReadXDQueryStartElement(reader, "Condition");
            IDQExpression cond = DQConditionParser.Parse(context);
            reader.Skip();
            return cond;
        }

        private static DQDmoSource ParseDmoSource(ParseContext context)
        {
            XmlReader reader = context.Reader;
            System.Type dmoCs = null;
            string alias = null;
            // Attributes are read by name in any order. A missing one leaves null, and
            // Type.GetType with throwOnError throws if the class cannot be loaded.
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                case "class":
                    dmoCs = System.Type.GetType(reader.Value, true);
                    break;
                case "alias":
                    alias = reader.Value;
                    break;
                }
            }
            // Skip from an attribute skips the whole element, so the reader lands after the
            // DmoClass.
            reader.Skip();
            return new DQDmoSource(new JoinAlias(alias, dmoCs));
        }
    }
}
