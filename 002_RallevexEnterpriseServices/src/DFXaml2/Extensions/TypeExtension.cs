using System;

namespace Rallevex.EnterpriseServices.DFXaml2.Extensions
{
	/// <summary>
	/// "{x:Type prefix:Name}" stands for the type.
	/// </summary>
	internal sealed class TypeExtension : ValueExtension
	{
		readonly string mTypeName;

		public TypeExtension(string typeName)
		{
			mTypeName = typeName;
		}

		public override object Parse(ParseContext context)
		{
			return context.ResolveXamlType(mTypeName);
		}
	}
}
