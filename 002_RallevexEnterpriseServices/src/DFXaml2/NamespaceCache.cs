using System.Collections.Generic;
using System.Xml.Linq;

using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.DFXaml2
{
	/// <summary>
	/// Parses each XAML namespace once and keeps its mapper.
	/// </summary>
	internal sealed class NamespaceCache
	{
		readonly IDictionary<XNamespace, NamespaceMapper> mMappers = new Dictionary<XNamespace, NamespaceMapper>();

		public NamespaceMapper Get(XNamespace ns)
		{
			return mMappers.GetOrAdd(ns, NamespaceMapper.Parse);
		}
	}
}
