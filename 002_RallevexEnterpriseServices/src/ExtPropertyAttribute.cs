/*
 * Marks the property that holds a class's extension-property collection and turns it into one
 * property descriptor per extension record stored for that class. Every descriptor shares a single
 * getter for the collection property and reads or writes its own entry in that collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Rallevex.Utils;
using Rallevex.Utils.ObjectManipulators;
using Rallevex.Utils.TypeDescs;

using Rallevex.EnterpriseServices.ExtPropertyStore;

namespace Rallevex.EnterpriseServices
{
    /// <summary>
    /// 表示一个类的扩展属性集合类型
    /// </summary>
    /// <exception cref="InvalidOperationException">一个类上定义了多个ExtPropertyCollectionAttribute</exception>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ExtPropertyAttribute : PropertyDescFactoryAttribute
    {
        public override IEnumerable<IPropertyDesc> CreatePropertyDescs(ITypeDesc type, PropertyInfo prop)
        {
            int cnt = 0;
            // Counts the public properties of the reflected type that carry this attribute,
            // inherited ones included; a second such property fails the assertion.
            foreach (PropertyInfo p in prop.ReflectedType.GetProperties()) {
                if (p.EIsDefined<ExtPropertyAttribute>(inherit: true))
                    cnt++;
            }
            PCheck.Assert(cnt < 2, "类'{0}'上定义了多个IExtPropertyCollection属性", type.FullName);

            //
            // 构造 ExtPropertyTypeStore
            //
            ExtPropertyTypeStore store = ExtPropertyStoreUtil.Resolve(type);
            // The store is validated before any descriptor is built from its records.
            store.Valid();

            //
            // 由于扩展属性在实现 IExtPropertyCollection 接口时将类型硬编码为 ExtPropertyCollection，
            // 因此可以放心使用 FoastPropertyAccessor
            //
            var getter = PropertyAccessorFactory.CreateGetter(prop);

            // Select is lazy, so the descriptors are created only when the result is enumerated.
            return store.Properties.Select(rec => new ExtPropertyDesc(type, rec, getter));
        }
    }
}
