/*
 * Marker attribute with no members, usable only on properties.
 */
using System;

namespace Rallevex.EnterpriseServices.JsonRpc
{
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class RpcPropertyAttribute : Attribute
	{
	}
}
