/*
 * Marks classes as business-object types and finds them in an assembly. A type counts when it is
 * not abstract and carries the attribute with Exclude false. GetBOClasses walks the exported types
 * lazily: it yields marked classes and, for each type marked with BOClassProviderAttribute,
 * creates an instance and yields the types it reports.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Rallevex.Json;
using Rallevex.Utils;

namespace FendaVan.WebPluginFramework
{
	[AttributeUsage(AttributeTargets.Class)]
	[TypeForwardedFrom("Wpf, Version=1.3.0.0, Culture=neutral, PublicKeyToken=a04fa581c0f74d43")]
	public sealed class BOClassAttribute : Attribute
	{
		private bool mExclude;

		public bool Exclude
		{
			get { return mExclude; }
			set { mExclude = value; }
		}
		public static bool IsBo(Type t)
		{
			return !t.IsAbstract && IsMarked(t);
		}

		private static bool IsMarked(Type t)
		{
			var attr = t.GetAttribute<BOClassAttribute>();
			if (attr == null)
				return false;
			return !attr.Exclude;
		}

		[Obsolete("should no one use this")]
		public static IEnumerable<Type> GetBOClasses(Assembly asm)
		{
			foreach (var type in asm.GetExportedTypes())
			{
				if (type.IsAbstract)
					continue;
				if (type.IsClass && IsBo(type))
					yield return type;
				if (BOClassProviderAttribute.IsDefined(type))
				{
					// Activator needs a public parameterless constructor here; a type marked both
					// ways is yielded and also expanded.
					var provider = (IBOClassProvider)Activator.CreateInstance(type);
					foreach (var boType in provider.GetBOClasses())
						yield return boType;
				}
			}
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	[TypeForwardedFrom("Wpf, Version=1.3.0.0, Culture=neutral, PublicKeyToken=a04fa581c0f74d43")]
	public sealed class BOClassProviderAttribute : Attribute
	{
		public static bool IsDefined(Type type)
		{
			return Attribute.IsDefined(type, typeof(BOClassProviderAttribute));
		}
	}
}
