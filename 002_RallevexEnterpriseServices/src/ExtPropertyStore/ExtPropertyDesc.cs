/*
 * Describes one extension-property record as an IPropertyDesc. Values live in the owner object's
 * ExtPropertyCollection, which is reached through the shared getter and indexed by the record's
 * name. Attributes are not read by reflection; they are synthesized from the record on each
 * request. GetAttribute and IsDefined go through GetAttributes. For the DFExtPropertyAttributeBase
 * family it yields one attribute per Exts entry; otherwise it asks GetSingleAttribute for one
 * attribute built from the prompt, nullability, length or drop-list settings. The value type comes
 * from ExtPropertyStoreUtil.MapToDotnet at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Rallevex.Utils;
using Rallevex.Utils.Collections;
using Rallevex.Utils.TypeDescs;
using Rallevex.EnterpriseServices.DataForm;
using Rallevex.EnterpriseServices.DomainObjects2;

namespace Rallevex.EnterpriseServices.ExtPropertyStore
{
    sealed class ExtPropertyDesc : IPropertyDesc
    {
        private ExtPropertyRec mRec;
        private Func<object, object> mGetter;
        private ITypeDesc mType;
        private ITypeDesc mOwner;

        public ExtPropertyDesc(ITypeDesc owner, ExtPropertyRec rec, Func<object, object> getter)
        {
            mRec = rec;
            mGetter = getter;
            mType = ExtPropertyStoreUtil.MapToDotnet(mRec);
            mOwner = owner;
        }

        //
        // ITypeDescBase
        //
        public Boolean IsDefined<T>() where T : Attribute
        {
            return GetAttribute<T>() != null;
        }

        public T GetAttribute<T>() where T : Attribute
        {
            var attrs = GetAttributes<T>();
            // E.g. a record with Exts keys "DropListType" and "Width", asked for
            // DFExtPropertyAttribute, gives two attributes and throws AmbiguousMatchException.
            switch (attrs.Count()) {
            case 0:
                return null;

            case 1:
                return attrs.First();

            default:
                throw new AmbiguousMatchException();
            }
        }

        /// <summary>
        /// The type tests run in order and the first that passes decides, even when it builds
        /// nothing; unmatched types give default(T), which is null for attributes.
        /// </summary>
        private T GetSingleAttribute<T>()
        {
            if (typeof(T) == typeof(LogicNameAttribute)) {
                // An empty prompt gives no LogicNameAttribute.
                if (mRec.Prompt.Length != 0) {
                    var attr = new LogicNameAttribute(mRec.Prompt);
                    return (T)(Object)attr;
                }
            }
            else if (typeof(DomainObjects2.DBColumnAttributeBase).IsAssignableFrom(typeof(T))) {
                return (T)CreateDbColumnAttribute();
            }
            else if (typeof(T) == typeof(IsExtPropertyAttribute)) {
                // Returns the instance from Object<IsExtPropertyAttribute>.Instance instead of a
                // new one, so every extension property reports this attribute.
                var attr = Rallevex.Utils.Object<IsExtPropertyAttribute>.Instance;
                return (T)(Object)attr;
            }
            else if (typeof(DataForm.DFDataKindAttributeBase).IsAssignableFrom(typeof(T))) {
                return (T)CrateDataKindAttribute();
            }
            else if (typeof(DataForm.DFEnableNullInputUIAttributeBase).IsAssignableFrom(typeof(T))) {
                return (T)CreateDFEnableNullInputUIAttribute();
            }
            else if (typeof(DataForm.BaseDFValidatorFactoryAttribute).IsAssignableFrom(typeof(T))) {
                return (T)CreateDFValidatorFactoryAttribute();
            }

            return default(T);
        }

        private Object CreateDFValidatorFactoryAttribute()
        {
            // Only non-nullable records get DFNotEmptyAttribute; nullable ones get none.
            if (!mRec.AllowNull)
                return new DataForm.DFNotEmptyAttribute();

            return null;
        }

        private Object CreateDFEnableNullInputUIAttribute()
        {
            // Non-nullable records get DFEnableNullInputUIAttribute(false); nullable ones get
            // none.
            if (!mRec.AllowNull)
                return new DataForm.DFEnableNullInputUIAttribute(false);

            return null;
        }


        private Object CrateDataKindAttribute()
        {
            Object dyna;
            // The DropListType value is cast to String, so a non-string entry throws
            // InvalidCastException.
            if (mRec.Exts.TryGetValue("DropListType", out dyna)) {
                var attr = new DataForm.DFDataKindAttribute((String)dyna);
                return attr;
            }

            return null;
        }

        public IEnumerable<T> GetAttributes<T>() where T : Attribute
        {
            // This family bypasses GetSingleAttribute and maps every Exts entry, key and value, to
            // one attribute.
            if (typeof(Rallevex.EnterpriseServices.DataForm.DFExtPropertyAttributeBase).IsAssignableFrom(typeof(T))) {
                return CreateDFExtPropertyAttribute().Cast<T>();
            }

            T attr = GetSingleAttribute<T>();
            // A null from GetSingleAttribute becomes an empty sequence, which GetAttribute turns
            // back into null.
            if (attr == null)
                return EnumerableUtil.Null<T>();
            return new T[] { attr };
        }

        private IEnumerable<DFExtPropertyAttribute> CreateDFExtPropertyAttribute()
        {
            return mRec.Exts.Select(ext => new DFExtPropertyAttribute(ext.Key, ext.Value));
        }

        private object CreateDbColumnAttribute()
        {
            DbColumnAttribute attr = new DbColumnAttribute();

            //
            // 设置扩展库中特有的一些内容
            //
            if (Type.Kind == TypeKind.Text) {
                attr.Length = mRec.Length;
            }
            else if (Type.Kind == TypeKind.Decimal) {
                attr.Precision = (byte)mRec.Length;
                attr.Scale = (byte)mRec.Decimals;
            }

            attr.DefaultValue = mRec.DefaultValue;
            attr.AllowNull = mRec.AllowNull;

            return attr;
        }

        //
        // IPropertyDesc
        //
        public String Name
        {
            get {
                return mRec.Name;
            }
        }

        public Object GetValue(Object obj)
        {
            // mGetter reads the owner's collection property, and the cast expects an
            // ExtPropertyCollection.
            var extPropCollection = (ExtPropertyCollection)mGetter(obj);
            return extPropCollection[Name];
        }

        public void SetValue(Object obj, Object value)
        {
            var propertyCollection = (ExtPropertyCollection)mGetter(obj);
            propertyCollection[Name] = value;
        }

        /// <summary>
        /// Reported as writable because writes go through the collection indexer, not a property
        /// setter.
        /// </summary>
        public Boolean Writable
        {
            get {
                return true;
            }
        }

        public ITypeDesc Type
        {
            get {
                return mType;
            }
        }

        public ITypeDesc Owner
        {
            get {
                return mOwner;
            }
        }
    }
}
