/*
 * Builds an object from an XML element in two steps: Create makes it, then Fill fills it.
 */
using System.Xml.Linq;

namespace Rallevex.EnterpriseServices.DFXaml2 {
    interface IObjectLoader {
        object Create(ParseContext context, XElement node);
        void Fill(ParseContext context, XElement node, object obj);
    }
}
