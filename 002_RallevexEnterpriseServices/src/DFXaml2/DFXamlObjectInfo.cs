/*
 * Holds, per type, the reflected public instance properties, the declared content property, and
 * events looked up on demand for the loader. Get builds each type's info once and keeps it in a
 * process-wide concurrent cache. Missing properties and a missing content property raise
 * RallevexLibException when they are requested by name.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using Rallevex.Utils;
using System.Collections.Concurrent;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.DFXaml2
{
	sealed class DFXamlObjectInfo
	{
		private readonly Type mType;
		private readonly ConcurrentDictionary<string, DFXamlEventInfo> mEvents = new ConcurrentDictionary<string, DFXamlEventInfo>();
		private readonly DFXamlPropInfo mContentProperty;
		private readonly IDictionary<string, DFXamlPropInfo> mProps;
		private readonly string mTypeName;

		private DFXamlObjectInfo(Type type)
		{
			mType = type;
			mTypeName = type.Name;
			// 搜集 PropInfo
			var allProp = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
			mProps = new Dictionary<string, DFXamlPropInfo>(allProp.Length);
			foreach (var p in allProp)
			{
				// GetProperties can return one name more than once, for example when a property is
				// hidden with new; only the first one is kept.
				if (!mProps.ContainsKey(p.Name))
					mProps.Add(p.Name, new DFXamlPropInfo(p));
			}
			
			// 找 ContentProperty
			var csName = GetContentPropertyName(type);
			if (csName != null)
			{
				// A declared content property name with no matching public property makes
				// construction throw.
				mContentProperty = GetProperty(csName);
			}
		}
		
		private static string GetContentPropertyName(Type type)
		{
			if (!ContentPropertyAttribute.TryGet(type, out string name))
			{
				return null;
			}
			return name;
		}
		
		public DFXamlPropInfo ContentProperty
		{
			get {
				// A type without a content property fails only when one is needed, not when its
				// info is built.
				if (mContentProperty == null)
				{
					throw new RallevexLibException("`" + mTypeName + "'没有定义ContentProperty");
				}
				return mContentProperty;
			}
		}
		
		public static DFXamlObjectInfo Get(Type type)
		{
			return mCache.GetOrAdd(
				type, 
				(x) => new DFXamlObjectInfo(x));
		}
		
		private static readonly ConcurrentDictionary<Type, DFXamlObjectInfo> mCache = new ConcurrentDictionary<Type, DFXamlObjectInfo>();

		public bool TryGetProperty(string name, out DFXamlPropInfo p)
		{
			return mProps.TryGetValue(name, out p);
		}

		public DFXamlPropInfo GetProperty(string name)
		{
			DFXamlPropInfo ret;
			if (!TryGetProperty(name, out ret))
			{
				throw new RallevexLibException("`" + mTypeName + "'没有定义属性:" + name);
			}
			return ret;
		}

		public bool TryGetEvent(string name, out DFXamlEventInfo e)
		{
			// A missing event is cached as null as well, so a failed lookup is not repeated.
			e = mEvents.GetOrAdd(
				name,
				(x) => {
					var info = mType.GetEvent(x);
					if (info == null)
						return null;
					return new DFXamlEventInfo(info);
				});
			return e != null;
		}
	}
}
