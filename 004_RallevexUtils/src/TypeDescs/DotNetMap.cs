/*
 * Builds and caches reflection-based descriptions of .NET types and their public instance
 * properties. TypeDesc.Get maps a Type to a DotNetTypeDesc through a load-on-demand cache, and
 * returns Null when the type is null. Each DotNetTypeDesc builds its property dictionary once in
 * its constructor, and a PropertyDescFactoryAttribute on a property can supply other descriptors
 * in place of the default DotNetPropertyDesc. A DotNetPropertyDesc creates its getter, setter and
 * property-type descriptor on first use, reentering TypeDesc.Get for the property's type.
 * Serialization writes only a helper type that resolves back through TypeDesc.Get when
 * deserialized.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

using Rallevex.Utils;
using Rallevex.Utils.Collections;
using Rallevex.Utils.ObjectManipulators;

namespace Rallevex.Utils.TypeDescs
{
    /// <summary>
    /// 基于.Net 平台的<see cref="IPropertyDesc"/>实现
    /// </summary>
    internal sealed class DotNetPropertyDesc : IPropertyDesc
    {
        #region Fields
        /// <summary>
        /// 拥有该属性的类型
        /// </summary>
        private readonly DotNetTypeDesc mOwner;
        /// <summary>
        /// 属性对应的C#属性
        /// </summary>
        private readonly PropertyInfo mPropInfo;
        /// <summary>
        /// 属性名称
        /// </summary>
        private readonly string mName;
        /// <summary>
        /// 用于获取属性值的委托
        /// </summary>
        private Func<object, object> mGetter;
        /// <summary>
        /// 用于设置属性值的委托
        /// </summary>
        private Action<object, object> mSetter;
        /// <summary>
        /// 属性的类型
        /// </summary>
        private ITypeDesc mType;
        /// <summary>
        /// Computed once in the constructor, so reading Writable never builds the setter delegate.
        /// </summary>
        private readonly bool mWritable;
        /// <summary>
        /// <see cref="OnClassPropertyAttributeAttribute"/>属性缓存，
        /// 用于缓存指定的特性类型是否定义了<see cref="OnClassPropertyAttributeAttribute"/>
        /// </summary>
        private static readonly ConcurrentDictionary<Type, bool> mOnClassPropertyCache = new ConcurrentDictionary<Type, bool>();
        #endregion

        /// <summary>
        /// Only captures the owner, the property and its name; the getter, setter and type
        /// descriptor stay null until first use. Building a type's descriptor therefore does not
        /// resolve descriptors for its property types.
        /// </summary>
        public DotNetPropertyDesc(DotNetTypeDesc owner, PropertyInfo prop)
        {
            this.mOwner = owner;
            this.mPropInfo = prop;
            this.mName = prop.Name;
            this.mWritable = ResolveWritable(prop);
        }

        private static bool ResolveWritable(PropertyInfo prop)
        {
            // A property without a setter still counts as writable when
            // DynamicFieldPropertySetterCreater.IsFieldAvailable reports true for it.
            return prop.CanWrite || DynamicFieldPropertySetterCreater.IsFieldAvailable(prop);
        }


        #region ICustomAttributeProvider Members

        /// <summary>
        /// 指定的类型T是否被定义在该实例上
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public bool IsDefined<T>() where T : Attribute
        {
            // Passes inherit = true, so attributes declared on an overridden base property also
            // count.
            return ReflectionUtil.EIsDefined<T>(mPropInfo, true);
        }

        /// <summary>
        /// 查找指定类型T的attribute
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T GetAttribute<T>() where T : Attribute
        {
            // Returns null when there is no match and throws AmbiguousMatchException when there
            // are two or more; the enumerator is walked by hand so that at most two items are
            // pulled.
            var attr = GetAttributes<T>().GetEnumerator();
            if (!attr.MoveNext())
            {
                return default(T);
            }
            var rtn = attr.Current;
            if (attr.MoveNext())
            {
                throw new AmbiguousMatchException();
            }
            attr.Dispose();
            return rtn;
        }

        /// <summary>
        /// Attribute types marked with OnClassPropertyAttributeAttribute are read from the owning
        /// class and its bases by property name. All other attribute types are read from the
        /// property itself with inheritance.
        /// </summary>
        public IEnumerable<T> GetAttributes<T>() where T : Attribute
        {
            if (!IsDefinedOnClassPropertyAttribute<T>())
            {
                return ReflectionUtil.EGetAttributes<T>(mPropInfo, true);
            }
            return GetAttrs<T>(mOwner.Type, this.Name);

        }

        private static bool IsDefinedOnClassPropertyAttribute<T>()
        {
            // Caches, per attribute type T, whether T carries OnClassPropertyAttributeAttribute.
            // If two threads race, GetOrAdd may run the check twice, but both runs produce the
            // same value.
            return mOnClassPropertyCache.GetOrAdd(typeof(T),
                        x => ReflectionUtil.EIsDefined<OnClassPropertyAttributeAttribute>(x, true));
        }

        /// <summary>
        /// 查找指定的类型上的属性上指定的Attribute
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="type"></param>
        /// <param name="propName"></param>
        /// <returns></returns>
        private static T[] GetAttrs<T>(Type type, String propName) where T : Attribute
        {
            // Searches one type level at a time: class-level attributes naming the property, then
            // attributes on the property as declared on this exact type, then the base type. The
            // first level with any match wins. For example, if only Base declares a matching
            // attribute for "Name", Derived finds nothing at its own level and the call recurses
            // into Base, which returns it. Reaching a type with no BaseType yields an empty array.
            var classAttrs = GetAttrsOnClass<T>(type, propName);
            if (classAttrs.Length > 0)
                return classAttrs;
            var prop = type.GetProperty(propName, BindingFlags.DeclaredOnly |
                                                  BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
            if (prop != null)
            {
                var attrs = (T[])Attribute.GetCustomAttributes(prop, typeof(T), false);
                if (attrs.Length > 0)
                    return attrs;
            }
            if (type.BaseType != null)
            {
                return GetAttrs<T>(type.BaseType, propName);
            }
            return Array<T>.Empty;
        }

        /// <summary>
        /// 获取指定类型的上指定属性的Attribute，这些Attribute必须实现
        /// <see cref="IOnClassPropertyAttribute"/>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="type"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        private static T[] GetAttrsOnClass<T>(Type type, String prop) where T : Attribute
        {
            // Reads only attributes declared directly on this type. Each one is cast to
            // IOnClassPropertyAttribute, so the attribute type T must implement it.
            var attrsOnClass = (T[])Attribute.GetCustomAttributes(type, typeof(T), false);
            var attrsOnProp = new List<T>(attrsOnClass.Length);
            foreach (var x in attrsOnClass)
            {
                var attr = (IOnClassPropertyAttribute)x;
                // Runs for every class-level attribute of type T, not only the one being looked
                // up, so an attribute naming a property the type lacks is reported on any lookup
                // through this type.
                PCheck.IsNotNull(type.GetProperty(attr.Property), "类'{0}'上定义的'{1}'的property '{2}'错误，找不到对应的属性",
                               type.FullName, attr.GetType().FullName, attr.Property);

                // Plain string equality, so the match is case-sensitive and exact.
                if (attr.Property == prop)
                {
                    attrsOnProp.Add(x);
                }
            }
            return attrsOnProp.ToArray();
        }
        #endregion

        #region IPropertyDesc Members

        /// <summary>
        /// 属性的名称
        /// </summary>
        public String Name { get { return mName; } }

        /// <summary>
        /// 获取属性值
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public object GetValue(object obj)
        {
            // The delegate is built on the first call and reused afterwards.
            if (mGetter == null)
            {
                mGetter = PropertyAccessorFactory.CreateGetter(mPropInfo);
            }
            return mGetter(obj);
        }

        public bool Writable
        {
            get { return mWritable; }
        }

        /// <summary>
        /// 用于设置属性的值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public void SetValue(object obj, object value)
        {
            if (mSetter == null)
            {
                // The setter is built before the argument checks, so a failing first call still
                // leaves the delegate cached.
                mSetter = PropertyAccessorFactory.CreateSetter(mPropInfo);
            }
			PCheck.IsNotNull(obj, "owner不能为空，'{0}.'{1}'", mOwner.FullName, this.Name);
            // Null is rejected only when the property's type does not allow null. For example,
            // null into an int property reaches PCheck.Fail, while null into int? or string
            // reaches the setter.
            if (value == null && !this.Type.AllowNull)
            {
                PCheck.Fail("'{0}的属性'{1}'不能接受空值", mOwner.FullName, this.Name);
            }
            mSetter(obj, value);
        }

        /// <summary>
        /// 属性的类型
        /// </summary>
        public ITypeDesc Type
        {
            get
            {
                if (mType == null)
                {
                    // Resolves lazily through the shared cache, so properties of the same type
                    // share one descriptor until the cache is reset.
                    mType = TypeDesc.Get(mPropInfo.PropertyType);
                }
                return mType;
            }
        }

        /// <summary>
        /// 拥有该属性的Owner
        /// </summary>
        public ITypeDesc Owner
        {
            get { return mOwner; }
        }

        #endregion
    }
    /// <summary>
    /// 表示.Net平台上面的类型的描述
    /// </summary>
    [Serializable]
    public sealed class DotNetTypeDesc : IDotNetTypeDesc, ISerializable
    {
        #region Field
        /// <summary>
        /// 类型名称
        /// </summary>
        private readonly String mFullName;
        /// <summary>
        /// 类型简短名
        /// </summary>
        private readonly String mName;
        /// <summary>
        /// 属性集
        /// </summary>
        private readonly IDictionary<String, IPropertyDesc> mProperties;

        /// <summary>
        /// 用于创建该类型对象的C#类型
        /// </summary>
        private readonly Type mType;
        /// <summary>
        /// 是否允许nullable
        /// </summary>
        private readonly Boolean mAllowNull;
        /// <summary>
        /// 创建方法
        /// </summary>
        private Func<object> mCreator;
        #endregion

        #region Constructor


        /// <summary>
        /// 由.Net平台的类型构造成
        /// </summary>
        /// <param name="type"></param>
        public DotNetTypeDesc(Type type)
        {
            // Enums are refused outright with RallevexLibException.
            if (type.IsEnum)
                throw new RallevexLibException("TypeDesc不支持枚举，相关类型'{0}'", type.FullName);
            mFullName = type.FullName;
            this.mName = type.Name;
            this.mType = type;
            // Properties are built before mAllowNull is assigned, and `this` is handed to each
            // property descriptor and factory while the constructor is still running.
            this.mProperties = CreateProperties();
            this.mAllowNull = GetAllowNull(type);
        }

        private static bool GetAllowNull(Type type)
        {
            // Reference types and Nullable<T> allow null, other value types do not: string gives
            // true, int gives false, int? gives true.
            return !type.IsValueType || type.IsNullableType();
        }

        private IDictionary<String, IPropertyDesc> CreateProperties()
        {
            var props = Util.GetProperties(mType);
            var rtn = new Dictionary<String, IPropertyDesc>(props.Length);
            foreach (var prop in props)
            {
                // A factory attribute replaces the default descriptor entirely. It may yield any
                // number of descriptors, including none, and the loop then skips to the next
                // property.
                var propFactory = prop.EGetAttribute<PropertyDescFactoryAttribute>();
                if (propFactory != null)
                {
                    foreach (var propDesc in propFactory.CreatePropertyDescs(this, prop))
                    {
                        AddProperty(rtn, propDesc);
                    }
                    continue;
                }
                AddProperty(rtn, new DotNetPropertyDesc(this, prop));
            }
            return rtn.ReadOnly();
        }

        private static void AddProperty(IDictionary<String, IPropertyDesc> props, IPropertyDesc propDesc)
        {
            // The first descriptor registered under a name is kept and later ones with the same
            // name are dropped without error, including ones yielded by factories.
            if (!props.ContainsKey(propDesc.Name))
            {
                props.Add(propDesc.Name, propDesc);
            }
        }
        #endregion

        #region IClassDesc Members

        /// <summary>
        /// 属性集
        /// </summary>
        public IDictionary<String, IPropertyDesc> Properties
        {
            get { return mProperties; }
        }

        /// <summary>
        /// 当前类关联的.Net平台的类型
        /// </summary>
        public Type Type
        {
            get { return mType; }
        }

        /// <summary>
        /// 创建一个该类实例
        /// </summary>
        /// <returns></returns>
        public object CreateInstance()
        {
            if (mCreator == null)
            {
                // The creator delegate comes from InstanceCreaterFactory on the first call and is
                // cached for later calls.
                this.mCreator = InstanceCreaterFactory.Create(mType);
            }
            return mCreator();
        }
        #endregion

        #region ICustomAttributeProvider Members

        /// <summary>
        /// Type-level attribute queries have no class-property path; they go straight to the
        /// reflected type with inheritance.
        /// </summary>
        public bool IsDefined<T>() where T : Attribute
        {
            return ReflectionUtil.EIsDefined<T>(mType, true);
        }

        public T GetAttribute<T>() where T : Attribute
        {
            return ReflectionUtil.EGetAttribute<T>(mType);
        }

        public IEnumerable<T> GetAttributes<T>() where T : Attribute
        {
            return ReflectionUtil.EGetAttributes<T>(mType, true);
        }

        #endregion

        #region ITypeDescBase Members

        /// <summary>
        /// 类型的名称
        /// </summary>
        public String FullName
        {
            get { return mFullName; }
        }

        /// <summary>
        /// 类型的简单名称
        /// </summary>
        public String Name
        {
            get { return mName; }
        }

        /// <summary>
        /// 类型种类
        /// </summary>
        public TypeKind Kind
        {
            // Recomputed on each read from the unwrapped type, so int? reports the same kind as
            // int.
            get { return doGetTypeKind(this.Type.UnWrapNullable()); }
        }

        private static TypeKind doGetTypeKind(Type type)
        {
            // TypeKind is cast directly from TypeCode, so built-in codes map one to one. Only
            // types whose code is Object are refined further. For example, decimal stays Decimal,
            // while Guid and byte[] both have TypeCode.Object and are caught by the checks below.
            var kind = ((TypeKind)Type.GetTypeCode(type));
            if (kind == TypeKind.Object)
            {
                if (Money.IsMoneyType(type))
                {
                    return TypeKind.Money;
                }
                if (NamedValue.IsNamedValueType(type))
                {
                    return TypeKind.NamedValue;
                }
                if (type == typeof(LookupValue))
                {
                    return TypeKind.LookupValue;
                }
                if (type == typeof(Guid))
                {
                    return TypeKind.Guid;
                }
                if (type == typeof(byte[]))
                {
                    return TypeKind.ByteArray;
                }

            }
            // Any other object type keeps TypeKind.Object.
            return kind;
        }

        /// <summary>
        /// 指定的类型是否允许，Nullable
        /// </summary>
        public bool AllowNull
        {
            get { return mAllowNull; }
        }

        /// <summary>
        /// Nullable类型->所分装的类型，非Nullable类型->本身
        /// </summary>
        /// <returns></returns>
        public ITypeDesc UnWrapNullable()
        {
            // Returns the cached descriptor of the underlying type, or this type's own descriptor
            // when it is not Nullable<T>.
            return TypeDesc.Get(Type.UnWrapNullable());
        }

        /// <summary>
        /// 所对应的Nullable类型
        /// </summary>
        /// <returns></returns>
        public ITypeDesc WrapNullable()
        {
            // Reference types and types that are already nullable return themselves; for example,
            // int maps to the descriptor of int?.
            if (!this.Type.IsValueType || this.Type.IsNullableType())
            {
                return this;
            }
            return TypeDesc.Get(this.Type.MakeNullableType());
        }
        #endregion

        #region methods
        public override String ToString()
        {
            return FullName;
        }

        #region ISerializable
        /// <summary>
        /// Holds no state: the described type travels only as the generic argument, and
        /// GetRealObject swaps the helper for the descriptor from TypeDesc.Get in the receiving
        /// process.
        /// </summary>
        [Serializable]
        private sealed class SerialHelper<T> : IObjectReference
        {
            public object GetRealObject(StreamingContext context)
            {
                return TypeDesc.Get(typeof(T));
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes no fields. Only the closed helper type such as SerialHelper<Foo> is recorded,
            // and deserialization turns it back into TypeDesc.Get(typeof(Foo)).
            info.SetType(typeof(SerialHelper<>).MakeGenericType(Type));
        }
        #endregion


        /// <summary>
        /// Equality depends only on the wrapped Type, so descriptors rebuilt after a cache reset
        /// still compare equal to older instances.
        /// </summary>
        public override Boolean Equals(object obj)
        {
            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }
            var other = obj as DotNetTypeDesc;
            if (other == null)
            {
                return false;
            }
            return this.Type.Equals(other.Type);
        }

        /// <summary>
        /// Hashes the wrapped Type, matching the rule used by Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Type.GetHashCode();
        }
        #endregion


    }
    /// <summary>
    /// 用于创建<see cref="IPropertyDesc"/>的类
    /// 修饰所需的定制的属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class PropertyDescFactoryAttribute : Attribute
    {
        /// <summary>
        /// Receives the owning descriptor while it is still being constructed, together with the
        /// reflected property, and returns the descriptors to register for that property.
        /// </summary>
        public abstract IEnumerable<IPropertyDesc> CreatePropertyDescs(ITypeDesc type, PropertyInfo prop);
    }
    /// <summary>
    /// TypeDesc（Type describe）
    /// 类型描述
    /// </summary>
    public static class TypeDesc
    {
        #region DotNet平台

        private static ITypeDesc DotNetLoader(Type t)
        {
            return new DotNetTypeDesc(t);
        }
        /// <summary>
        /// Descriptors are created by DotNetLoader the first time a type is requested through the
        /// indexer.
        /// </summary>
        private static readonly IOnLoadObjectCache<Type, ITypeDesc> mTypeCache = new OnLoadObjectCache<Type, ITypeDesc>(DotNetLoader);
        #endregion

        #region null TypeDesc

        /// <summary>
        /// 空类型，用于空引用时，消除空引用检查
        /// </summary>
        public static ITypeDesc Null
        {
            // Shared NullTypeDesc instance returned for null types so callers can skip null
            // checks.
            get { return Rallevex.Utils.Object<NullTypeDesc>.Instance; }
        }
        #endregion
        #region 实现

        /// <summary>
        /// 获取.Net 平台下<paramref name="type"/>描述的TypeDesc
        /// </summary>
        /// <param name="type">为null时返回<see cref="Null"/></param>
        /// <returns></returns>
        public static ITypeDesc Get(System.Type type)
        {
            if (type == null)
            {
                return Null;
            }
            // Registers Reset with ResetUtil on every non-null lookup, so a reset triggered
            // through ResetUtil can empty this cache.
            ResetUtil.Add(Reset);
            return mTypeCache[type];
        }

        /// <summary>
        /// 清空类型缓存
        /// </summary>
        private static void Reset()
        {
            // After clearing, the next Get for a type builds a fresh descriptor, and its property
            // descriptors will create their delegates again.
            mTypeCache.Clear();
        }
        #endregion
    }

    static class Util
    {
        /// <summary>
        /// 返回类型公共属性
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static PropertyInfo[] GetProperties(Type type)
        {
            // Nullable<T> is unwrapped first, so int? exposes int's public instance properties;
            // static and non-public properties are excluded.
            return type.UnWrapNullable().GetProperties(BindingFlags.Instance | BindingFlags.Public);
        }
    }
}
