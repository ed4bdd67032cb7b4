/*
 * Reads a GroupBy element into a DQGroupBy, adding each child expression in order and leaving out
 * the null ones from filtered elements or absent QBE parameters. Unlike an And or Or group, an
 * empty result is still returned, not null.
 */
using System.Xml;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.XDQueries
{
    static class DQGroupByParser
    {
        public static DQGroupBy  Parse(ParseContext context)
        {
            XmlReader reader = context.Reader;
            Helper.ReadXDQueryStartElement( reader, "GroupBy" );
            DQGroupBy result = new DQGroupBy();
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                IDQExpression expr = DQExpressionParser.Parse( context );
                if (expr != null)
                    result.Expressions.Add( expr );
            }
            reader.Skip();
            return result;
        }
    }
}
