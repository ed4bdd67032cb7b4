using System;

namespace Rallevex.EnterpriseServices.DFXaml2
{
	/// <summary>
	/// The property is not written to DFXaml.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class NonDFXamlPropertyAttribute : Attribute
	{
	}
}
