using System;
using System.Collections;
using System.Xml.Linq;

namespace Rallevex.EnterpriseServices.DFXaml2
{
	/// <summary>
	/// Adds each child to the list; built-in element extensions such as x:Extra are applied to the
	/// list instead.
	/// </summary>
	sealed class ListLoader : LoaderBase, IObjectLoader
	{
		public ListLoader(Type type) : base(type)
		{}

		public object Create(ParseContext context, XElement node)
		{
			return Creator();
		}

		public void Fill(ParseContext context, XElement node, object obj)
		{
			var list = (IList)obj;
			foreach (var item in node.Elements())
			{
				if (!Util.TryParseElementExtension(obj, item, context))
				{
					list.Add(DFXamlUtil.Load(item, context));
				}
			}
		}
	}
}
