/*
 * Writes an array as a built-in Array element. The object is registered with its node before the
 * content is written, the element type goes into a Type attribute, and the items follow as list
 * content.
 */
using System.Collections;
using System.Xml.Linq;

namespace Rallevex.EnterpriseServices.DFXaml2
{
	sealed class ArrayXamlWriter : IXamlObjectWriter
	{
		public XElement CreateNode(WriterContext context, object obj)
		{
			return new XElement(DFXamlUtil.BuiltIn + "Array");
		}

		public void WriteContent(WriterContext context, XElement node, object obj)
		{
			context.AddObject(obj, node);
			context.Define(DFXamlUtil.BuiltIn);
			node.Add(new XAttribute("Type", Util.GetTypeExtension(context, obj.GetType().GetElementType())));
			Util.WriteListContent(node, context, (IEnumerable)obj);
		}
	}
}
