/*
 * Writes an object to XML in two steps: CreateNode makes its element, then WriteContent fills it.
 */
using System;
using System.Xml.Linq;

namespace Rallevex.EnterpriseServices.DFXaml2 {
    interface IXamlObjectWriter {
        XElement CreateNode(WriterContext context, Object obj);
        void WriteContent(WriterContext context, XElement node, object obj);
    }
}
