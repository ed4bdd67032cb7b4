/*
 * Turns an expression element into an IDQExpression: Field becomes a field reference, QBE becomes
 * a value taken from the query parameters, and any other element becomes a literal read by
 * DQValueReader. Like the condition parser, it returns null for filtered elements and absent QBE
 * parameters, and it leaves the reader after the element.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.EnterpriseServices.Util;
using Rallevex.Utils;
using System.Xml;

namespace Rallevex.EnterpriseServices.DomainObjects2.XDQueries
{
    static class DQExpressionParser
    {
        public static IDQExpression  Parse(ParseContext context)
        {
            XmlReader reader = context.Reader;
            PCheck.Assert(reader.NodeType == XmlNodeType.Element, reader.NodeType.ToString());
            if (Helper.FilterIfdefs(context))
                return null;

            switch (reader.LocalName)
            {
            case "Field":
                return ParseField(context);
            case "QBE":
                return ParseQBE(context);
            }
            return CreateValueExpr(new DQValueReader(context).Read());
        }

        private static IDQExpression CreateValueExpr(object value)
        {
            return DQExpression.Value(value);
        }

        /// <summary>
        /// QBEIn also calls this to get the raw parameter, such as a list. An absent parameter and
        /// one whose value is null both give null.
        /// </summary>
        public static object GetQBEValue(ParseContext context)
        {
            XmlReader reader = context.Reader;
            PCheck.Assert(reader.NodeType == XmlNodeType.Element);
            PCheck.Assert(reader.LocalName == "QBE");
            string pname = reader.GetAttribute("paramName");
            PCheck.IsNotNull(pname, "缺少paramName属性，XDQuery.xsd不正确?");
            reader.Skip();
            object value;
            if (context.Parameters.TryGetValue(pname, out value))
                return value;
            else
                return null;
        }

        private static IDQExpression  ParseQBE(ParseContext context)
        {
            object obj = GetQBEValue(context);
            if (obj == null)
                return null;
            return CreateValueExpr(obj);
        }

        /// <summary>
        /// A paramName found among the parameters overrides the name attribute: with paramName="f"
        /// and f="Total" the field is Total under the same alias. That parameter value must be a
        /// string.
        /// </summary>
        private static IDQExpression  ParseField(ParseContext context)
        {
            XmlReader reader = context.Reader;
            PCheck.Assert(reader.LocalName == "Field");
            string alias = reader.GetAttribute("alias");
            string name = reader.GetAttribute("name");
            string pname = reader.GetAttribute("paramName");
            reader.Skip();
            object value;
            if (pname != null && context.Parameters.TryGetValue(pname, out value))
            {
                PCheck.Assert(value is string, "Field表达式的参数只能使用string类型");
                return DQExpression.Field(JoinAlias.Create(alias), (string)value);
            }
            else
                return DQExpression.Field(JoinAlias.Create(alias), name);
        }
    }
}
