/*
 * Marks a class with the name of one property and lets callers read that name back from a type.
 */
using System;

namespace Rallevex.Utils
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ContentPropertyAttribute : Attribute
	{
		private readonly string mProperty;
		public ContentPropertyAttribute(string property)
		{
			mProperty = property;
		}

		public string Property
		{
			get { return mProperty; }
		}

		/// <summary>
		/// Returns false with a null name when no ContentPropertyAttribute is found on the type;
		/// otherwise returns true with the stored name.
		/// </summary>
		public static bool TryGet(Type t, out string property)
		{
			ContentPropertyAttribute a = ReflectionUtil.EGetAttribute<ContentPropertyAttribute>(t);
			if (a != null)
			{
				property = a.Property;
				return true;
			}
			property = null;
			return false;
		}
	}
}
