using System;
using System.Diagnostics;

#pragma warning disable 1591

namespace System.Diagnostics.Contracts
{
	// This allows tools to specify custom methods that run after method entry, to validate parameters.
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	[Conditional("CONTRACTS_FULL")]
	internal sealed class ContractArgumentValidatorAttribute : Attribute
	{
	}

	// This allows tools to specify custom methods that can abbreviate or augment the postconditions
	// for other methods.
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	[Conditional("CONTRACTS_FULL")]
	internal sealed class ContractAbbreviatorAttribute : Attribute
	{
	}
}
