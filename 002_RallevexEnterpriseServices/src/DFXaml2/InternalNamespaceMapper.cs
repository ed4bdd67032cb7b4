/*
 * Maps the short names of the built-in namespace to the types that implement them. All instances
 * share one fixed static table. An unknown name raises a RallevexLibException rather than
 * returning null.
 */
using System;
using System.Collections.Generic;

using Rallevex.Utils;
using Rallevex.EnterpriseServices.DFXaml2.Extensions;

namespace Rallevex.EnterpriseServices.DFXaml2
{
	/// <summary>
	/// The names of the built-in namespace (DFXamlUtil.BuiltIn).
	/// </summary>
	internal sealed class InternalNamespaceMapper : NamespaceMapper
	{
		static readonly IDictionary<string, Type> mTypes = new Dictionary<string, Type>
		{
			{ "Array", typeof(Array) },
			{ "ByteArray", typeof(ByteArrayExtension) },
			{ "Type", typeof(TypeExtension) },
			{ "Null", typeof(NullExtension) },
			{ "ObjectRef", typeof(ObjectRefExtesnsion) },
			{ "Extra", typeof(ExtraExtension) },
		};

		public override Type ResolveType(string name)
		{
			Type type;
			// The lookup uses the dictionary's default comparer, so names must match case exactly.
			if (!mTypes.TryGetValue(name, out type))
			{
				throw new RallevexLibException("[DFXaml] `" + name + "' is not a built-in name");
			}
			return type;
		}
	}
}
