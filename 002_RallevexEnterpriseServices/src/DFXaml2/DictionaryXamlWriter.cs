using System.Collections;
using System.Xml.Linq;

namespace Rallevex.EnterpriseServices.DFXaml2
{
	/// <summary>
	/// Writes each value of a dictionary with its key in an x:Key attribute.
	/// </summary>
	sealed class DictionaryXamlWriter : IXamlObjectWriter
	{
		public XElement CreateNode(WriterContext context, object obj)
		{
			return Util.CreateXamlNodeByType(context, obj, obj.GetType());
		}

		public void WriteContent(WriterContext context, XElement node, object obj)
		{
			context.Define(DFXamlUtil.BuiltIn);
			foreach (DictionaryEntry entry in (IDictionary)obj)
			{
				var valueNode = DFXamlUtil.WriteObject(entry.Value, context);
				valueNode.SetAttributeValue(DFXamlUtil.BuiltIn + "Key", Util.GetTypeConverter(entry.Key.GetType()).ConvertToInvariantString(entry.Key));
				node.Add(valueNode);
			}
		}
	}
}
