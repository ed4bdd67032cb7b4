using System;
using System.Linq;
using System.Xml.Linq;

namespace Rallevex.EnterpriseServices.DFXaml2
{
	/// <summary>
	/// Reads x:Array: the Type attribute gives the element type and each child one element.
	/// </summary>
	sealed class ArrayLoader : IObjectLoader
	{
		public object Create(ParseContext context, XElement node)
		{
			object type;
			Util.AsExtension(context, node.Attribute("Type").Value, out type);
			return Array.CreateInstance((Type)type, node.Elements().Count());
		}

		public void Fill(ParseContext context, XElement node, object obj)
		{
			var array = (Array)obj;
			int i = 0;
			foreach (var item in node.Elements())
			{
				array.SetValue(DFXamlUtil.Load(item, context), i++);
			}
		}
	}
}
