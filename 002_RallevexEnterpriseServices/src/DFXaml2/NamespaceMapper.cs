/*
 * Chooses the type resolver for a namespace: the shared built-in mapper for the built-in
 * namespace, otherwise one parsed from the namespace text.
 */
using System;
using System.Xml.Linq;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DFXaml2
{
	abstract class NamespaceMapper
	{
		public static NamespaceMapper Parse(XNamespace url)
		{
			if (url == DFXamlUtil.BuiltIn)
			{
				return Object<InternalNamespaceMapper>.Instance;
			}
			return CustomNamespaceMapper.Parse(url);
		}
		
		public abstract Type ResolveType(string name);
	}
}
