/*
 * Exposes a property of the object held in a read-only property (the rec) as if it were a property
 * of the owner itself. GetValue and SetValue first read the rec from the target object, then read
 * or write the inner property on that rec. Accessor delegates are built lazily, and the rec
 * getter's initializer also builds the inner getter, so RecGetter must be read before PropGetter.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using Rallevex.Utils.ObjectManipulators;

namespace Rallevex.Utils
{
    /// <summary>
    /// ClassRec属性描述
    /// 
    /// 从ClassRec属性对应的ClassRec实例中取得真正的属性值
    /// </summary>
    sealed class ClassRecProperty : TypeDescs.IPropertyDesc
    {
        readonly TypeDescs.ITypeDesc mOwner;
        readonly PropertyInfo mRecProp;
        readonly PropertyInfo mProp;
        readonly string mName;

        /// <summary>
        /// Volatile, and assigned after mPropGetter, so a thread that reads a non-null mRecGetter
        /// also sees the inner getter.
        /// </summary>
        volatile Func<object, object> mRecGetter;
        Func<object, object> mPropGetter;
        Action<object, object> mPropSetter;
        bool mWritable;
        TypeDescs.ITypeDesc mType;

        public ClassRecProperty(TypeDescs.ITypeDesc owner, PropertyInfo recProp, PropertyInfo prop)
        {
            // Only read-only rec properties are accepted; a writable one fails the check.
            PCheck.IsFalse(recProp.CanWrite, "ClassRec属性必须是只读属性({0}.{1})", owner.FullName, recProp.Name);
            mOwner = owner;
            mRecProp = recProp;
            mProp = prop;
            mName = ResolveName(recProp, prop);
            mWritable = ResolveWritable(prop);
        }

        static bool ResolveWritable(PropertyInfo prop)
        {
            // Writable when the inner property has a setter or the helper reports a usable field
            // for it.
            return prop.CanWrite || DynamicFieldPropertySetterCreater.IsFieldAvailable(prop);
        }

        static string ResolveName(PropertyInfo recProp, PropertyInfo prop)
        {
            // Example: rec "Addr", inner "City" gives "Addr_City"; a rename with OldName "City"
            // and NewName "CityName" gives "CityName". A duplicate OldName makes ToDictionary
            // throw.
            var a = recProp.EGetAttributes<RenameAttribute>(true);
            if (a.Length == 0)
            {
                return recProp.Name + '_' + prop.Name;
            }
            else
            {
                var name = a.ToDictionary(x => x.OldName, x => x.NewName);
                CheckOldName(name.Keys, recProp);
                string mappedName;
                if (name.TryGetValue(prop.Name, out mappedName))
                {
                    return mappedName;
                }
                else
                {
                    return recProp.Name + '_' + prop.Name;
                }
            }
        }

        /// <summary>
        /// Calls are dropped outside DEBUG builds; it fails for any OldName that is not a property
        /// of the rec's type.
        /// </summary>
        [Conditional("DEBUG")]
        static void CheckOldName(IEnumerable<string> keys, PropertyInfo prop)
        {
            var type = prop.PropertyType;
            foreach (var key in keys)
            {
                if (type.GetProperty(key) == null)
                {
                    PCheck.Fail("ClassRec '{0}'中没有名称为'{1}'的属性", type.FullName, key);
                }
            }
        }

        public object GetValue(object obj)
        {
            // Reading RecGetter here also initializes mPropGetter, which PropGetter on the next
            // line depends on.
            var rec = RecGetter(obj); 
            return PropGetter(rec);
        }

        public void SetValue(object obj, object value)
        {
            var rec = RecGetter(obj); 
            // The value is written into the rec instance returned by the owner, not into the owner
            // itself.
            PropSetter(rec, value);
        }

        public bool Writable
        {
            get { return mWritable; }
        }

        public TypeDescs.ITypeDesc Owner
        {
            get { return mOwner; }
        }

        public bool IsDefined<T>() where T : Attribute
        {
            return mProp.EIsDefined<T>(true);
        }

        public T GetAttribute<T>() where T : Attribute
        {
            return mProp.EGetAttribute<T>();
        }

        public IEnumerable<T> GetAttributes<T>() where T : Attribute
        {
            return mProp.EGetAttributes<T>(true);
        }

        public TypeDescs.ITypeDesc Type
        {
            get
            {
                // Resolved on first access and cached.
                if (mType == null)
                {
                    mType = TypeDescs.TypeDesc.Get(mProp.PropertyType);
                }
                return mType;
            }
        }

        public string Name
        {
            get { return mName; }
        }

        Func<object, object> RecGetter
        {
            get
            {
                if (mRecGetter == null)
                {
                    mPropGetter = PropertyAccessorFactory.CreateGetter(mProp);
                    mRecGetter = PropertyAccessorFactory.CreateGetter(mRecProp);
                }
                return mRecGetter;
            }
        }

        Func<object, object> PropGetter
        {
            get
            {
                // Guards the ordering rule: this is non-null only after RecGetter has run.
                PCheck.IsNotNull(mPropGetter);
                return mPropGetter;
            }
        }

        Action<object, object> PropSetter
        {
            get
            {
                // Built on the first SetValue, independently of the getters.
                if (mPropSetter == null)
                {
                    mPropSetter = PropertyAccessorFactory.CreateSetter(mProp);
                }
                return mPropSetter;
            }
        }
    }
}
