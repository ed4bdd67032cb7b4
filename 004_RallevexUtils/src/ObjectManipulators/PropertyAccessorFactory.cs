/*
 * Supplies getter and setter delegates for properties through two static caches, each given a
 * factory function and a shared key comparer. A setter comes from the property-setter creator when
 * the property has a public set method, and from the field-based creator otherwise.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using Rallevex.Utils.Collections;

namespace Rallevex.Utils.ObjectManipulators
{
  public static class PropertyAccessorFactory
  {
    private static readonly OnLoadObjectCache<PropertyInfo, Func<object, object>>
        mGetterCache = new OnLoadObjectCache<PropertyInfo, Func<object, object>>(
            DynamicPropertyGetterCreater.Create, PropEqualityComparer.Default);

    private static readonly OnLoadObjectCache<PropertyInfo, Action<object, object>>
        mSetterCache = new OnLoadObjectCache<PropertyInfo, Action<object, object>>(
            key => key.GetSetMethod() != null
                ? DynamicPropertySetterCreater.Create(key)
                : DynamicFieldPropertySetterCreater.Create(key),
                PropEqualityComparer.Default);

    public static Func<object, object> CreateGetter(PropertyInfo prop)
    {
      return mGetterCache[prop];
    }

    public static Action<object, object> CreateSetter(PropertyInfo prop)
    {
      return mSetterCache[prop];
    }

      /// <summary>
      /// Two PropertyInfo objects count as the same key when their declaring type and name match.
      /// Lookups made through a derived type's reflection therefore share one entry.
      /// </summary>
      private sealed class PropEqualityComparer : IEqualityComparer<PropertyInfo>
    {
        private PropEqualityComparer()
        {
        }

        public bool Equals(PropertyInfo x, PropertyInfo y)
        {
            return x.DeclaringType == y.DeclaringType && x.Name == y.Name;
        }

        public int GetHashCode(PropertyInfo obj)
        {
            return obj.DeclaringType.GetHashCode() + obj.Name.GetHashCode();
        }

        public static readonly PropEqualityComparer Default = new PropEqualityComparer();
    }
  }
}
