/*
 * Builds an object from an element's text with a TypeConverter under the invariant culture; Fill
 * does nothing, since the whole value comes from that text.
 */
using System;
using System.ComponentModel;
using System.Xml.Linq;

namespace Rallevex.EnterpriseServices.DFXaml2
{
    internal sealed class TypeConverterLoader : IObjectLoader
    {
        readonly TypeConverter mConverter;
        
        public TypeConverterLoader(TypeConverter converter)
        {
            mConverter = converter;
        }
        
        public Object Create(ParseContext context, XElement node)
        {
            return mConverter.ConvertFromInvariantString(node.Value);
        }

        public void Fill(ParseContext context, XElement node, object obj)
        {
        }
    }
}
