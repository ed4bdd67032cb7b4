/*
 * Writes a byte array as a built-in ByteArray element whose text is the Base64 encoding of the
 * bytes.
 */
using System;
using System.Xml.Linq;

namespace Rallevex.EnterpriseServices.DFXaml2
{
	sealed class ByteArrayXamlWriter : IXamlObjectWriter
	{
		public XElement CreateNode(WriterContext context, object obj)
		{
			context.Define(DFXamlUtil.BuiltIn);
			return new XElement(DFXamlUtil.BuiltIn + "ByteArray");
		}
		
		public void WriteContent(WriterContext context, XElement node, object obj)
		{
			node.Value = Convert.ToBase64String((byte[])obj);
		}
	}
}
