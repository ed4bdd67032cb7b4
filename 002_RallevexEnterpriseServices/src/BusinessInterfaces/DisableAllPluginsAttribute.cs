/*
 * Marks an interface method whose wrapper calls the implementation directly, skipping all plugin
 * code.
 */
using System;
using System.Reflection;

namespace Rallevex.EnterpriseServices.BusinessInterfaces
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class DisableAllPluginsAttribute : Attribute
	{
		public static bool IsDefined(MethodInfo method)
		{
			return method.IsDefined(typeof(DisableAllPluginsAttribute), false);
		}
	}
}
