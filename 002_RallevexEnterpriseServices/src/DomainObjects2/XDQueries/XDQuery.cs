using System.Collections.Generic;
using System.IO;
using System.Xml;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.DomainObjects2.XDQueries
{
    /// <summary>
    /// Entry point of the XML query format: a &lt;Select&gt; element in SchemaNamespace becomes a
    /// DQueryDom.
    /// </summary>
    public static class XDQuery
    {
        public const string SchemaNamespace = "urn:Rallevex:XDQuery";

        public static DQueryDom Parse(TextReader xml, IDictionary<string, object> parameters)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;
            using (XmlReader reader = XmlReader.Create(xml, settings))
            {
                reader.MoveToContent();
                return DQueryDomParser.Parse(new ParseContext(reader, parameters));
            }
        }

        /// <summary>
        /// A &lt;Select&gt; nested in another query; it is parsed without parameters.
        /// </summary>
        public static DQueryDom Parse(XmlReader reader)
        {
            reader.MoveToContent();
            return DQueryDomParser.Parse(new ParseContext(reader, CollectionUtil.GetNullDictionary<string, object>()));
        }
    }
}
