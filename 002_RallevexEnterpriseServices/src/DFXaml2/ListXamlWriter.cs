using System.Collections;
using System.Xml.Linq;

namespace Rallevex.EnterpriseServices.DFXaml2
{
	/// <summary>
	/// Writes a list as its items, followed by x:Extra when the list carries an extra value.
	/// </summary>
	sealed class ListXamlWriter : IXamlObjectWriter
	{
		public XElement CreateNode(WriterContext context, object obj)
		{
			return Util.CreateXamlNodeByType(context, obj, obj.GetType());
		}

		public void WriteContent(WriterContext context, XElement node, object obj)
		{
			Util.WriteListContent(node, context, (IEnumerable)obj);
			var ex = obj as IDFXamlHasExtraValue;
			if (ex != null && ex.ExtraValue != null)
			{
				context.Define(DFXamlUtil.BuiltIn);
				node.Add(new XElement(DFXamlUtil.BuiltIn + "Extra", DFXamlUtil.WriteObject(ex.ExtraValue, context)));
			}
		}
	}
}
