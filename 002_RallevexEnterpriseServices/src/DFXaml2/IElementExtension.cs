/*
 * A hook called with an object, its XML element and the parse context.
 */
using System.Xml.Linq;

namespace Rallevex.EnterpriseServices.DFXaml2 {
    interface IElementExtension {
        void OnElement(object obj, XElement node, ParseContext context);
    }
}
