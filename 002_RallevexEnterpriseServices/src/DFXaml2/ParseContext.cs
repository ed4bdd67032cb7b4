using System;
using System.Collections.Generic;
using System.Xml.Linq;

using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DFXaml2
{
	/// <summary>
	/// Per-load state: objects by x:ID, scoped items and the namespace mappers.
	/// </summary>
	internal sealed class ParseContext
	{
		readonly IDictionary<string, object> mIDs = new Dictionary<string, object>();
		readonly StackedDictionary mItems = new StackedDictionary();
		readonly NamespaceCache mNamespaceCache = new NamespaceCache();

		public IDictionary<string, object> IDs
		{
			get { return mIDs; }
		}

		public StackedDictionary Items
		{
			get { return mItems; }
		}

		public NamespaceCache NamespaceCache
		{
			get { return mNamespaceCache; }
		}

		/// <summary>
		/// Resolves "prefix:Name", or "Name" in the default namespace, in the scope of the element
		/// being read.
		/// </summary>
		public Type ResolveXamlType(string name)
		{
			var node = (XElement)mItems["node"];
			int p = name.IndexOf(':');
			XNamespace ns = p < 0 ? node.GetDefaultNamespace() : node.GetNamespaceOfPrefix(name.Substring(0, p));
			if (ns == null)
			{
				throw new RallevexLibException("[DFXaml] prefix of `" + name + "' is not defined");
			}
			return mNamespaceCache.Get(ns).ResolveType(name.Substring(p + 1));
		}
	}
}
