/*
 * Marks a property so that every property of its declared type yields its own ClassRecProperty
 * descriptor for the owning type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.Utils
{
    #region ClassRec

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ClassRecAttribute : PropertyDescFactoryAttribute
    {
        public override IEnumerable<IPropertyDesc> CreatePropertyDescs(ITypeDesc type, PropertyInfo prop)
        {
            // The properties enumerated here come from the property's declared type, not from the
            // runtime type of any value.
            return from p in TypeDescs.Util.GetProperties(prop.PropertyType)
                   select new ClassRecProperty(type, prop, p);
        }

    }

    #endregion
}
