/*
 * Describes a class marked with DFClassAttribute as a named set of fields. Get builds at most one
 * stored instance per type descriptor in a static concurrent cache. That instance makes a
 * DFFieldInfo for each property not excluded by NonDFPropertyAttribute. GetAll finds such classes
 * among an assembly's exported types. Live info comes from a static, replaceable factory. ResetAll
 * is registered with ResetUtil whenever an instance is loaded or a factory is registered; it
 * empties the cache and restores the default factory. Serialization writes only the type, and
 * deserialization resolves it back through Get.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Runtime.Serialization;

using Rallevex.Utils;
using Rallevex.Utils.Collections;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DataForm
{

    [Serializable]
    public sealed class DFInfo : IDFInfo, ISerializable
    {
        #region serialzation support

        [Serializable]
        sealed class SerialzationHelper : ISerializable, IObjectReference
        {
            readonly ITypeDesc type;

            SerialzationHelper(SerializationInfo info, StreamingContext context) {
                this.type = (ITypeDesc)info.GetValue("type", typeof(ITypeDesc));
            }

            public void GetObjectData(SerializationInfo info, StreamingContext context) {
                throw new RallevexLibException("dotnet runtime engine error");
            }

            public object GetRealObject(StreamingContext context) {
                return DFInfo.Get(this.type);
            }
        }

        #endregion


        /// <summary>
        /// Entries are never removed one by one; only ResetAll clears them, all at once.
        /// </summary>
        static readonly ConcurrentDictionary<ITypeDesc, DFInfo> mCache = new ConcurrentDictionary<ITypeDesc, DFInfo>();

        private readonly ITypeDesc mType;

        private readonly IStringKeyedCollection<IDFField> mFields;

        private readonly string mName;

        private readonly string mLogicName;

        /// <summary>
        /// One factory shared by every DFInfo. It starts as, and is reset to,
        /// LiveInfoNotEnabledFactory.
        /// </summary>
        static IDFLiveInfoFactory mLiveFactory = new LiveInfoNotEnabledFactory();


        private DFInfo(ITypeDesc type)
        {
            // Only types marked with DFClassAttribute can be described; any other type throws
            // RallevexLibException.
            if (!type.IsDefined<DFClassAttribute>())
            {
                throw new RallevexLibException("'{0}'没有使用DFClassAttribute标记", type.FullName);
            }
            this.mType = type;
            this.mName = type.Name;
            this.mLogicName = DataFormUtil.ProcessResString(LogicNameAttribute.GetLogicName(type));

            var list = new List<IDFField>();
            // Fields keep the order of type.Properties.Values and are keyed by property name in
            // the collection built below.
            foreach (var propDesc in type.Properties.Values)
            {
                if (NonDFProperty(propDesc))
                {
                    continue;
                }
                var meta = DFMeta.GetByAttributes(propDesc);
                list.Add(new DFFieldInfo(this, propDesc, meta));
            }
            // The field list is wrapped read-only, so Fields cannot be changed after construction.
            this.mFields = new StringKeyedCollection<IDFField>(CollectionUtil.ReadOnly<IDFField>(list.ToArray()));
        }

        /// <summary>
        /// A property is skipped only when the attribute is present and its NonDFProperty flag is
        /// true; an attribute with false keeps the field.
        /// </summary>
        private static bool NonDFProperty(ITypeDescBase prop)
        {
            NonDFPropertyAttribute attr = prop.GetAttribute<NonDFPropertyAttribute>();
            return attr != null && attr.NonDFProperty;
        }

        public string Name
        {
            get { return this.mName; }
        }

        public string LogicName
        {
            get { return this.mLogicName; }
        }

        /// <summary>
        /// Called by the cache for each missing type, so ResetAll is registered with ResetUtil on
        /// every load.
        /// </summary>
        private static DFInfo LoadDFInfo(ITypeDesc dfClass)
        {
            ResetUtil.Add(ResetAll);
            return new DFInfo(dfClass);
        }

        /// <summary>
        /// ConcurrentDictionary.GetOrAdd may run LoadDFInfo more than once when threads race on a
        /// new type, but only one result is stored and returned to all of them.
        /// </summary>
        public static DFInfo Get(ITypeDesc dfClass)
        {
            return mCache.GetOrAdd(dfClass, LoadDFInfo);
        }

        public static DFInfo Get(Type dfClass)
        {
            return DFInfo.Get(TypeDesc.Get(dfClass));
        }

        private static void ResetAll()
        {
            mCache.Clear();
            mLiveFactory = new LiveInfoNotEnabledFactory();
        }

        /// <summary>
        /// Excluded types are matched against the excludes array by Array.IndexOf. Every other
        /// exported type with DFClassAttribute is resolved through Get, so the results are the
        /// cached instances.
        /// </summary>
        public static IDFInfo[] GetAll(Assembly assembly, params Type[] excludes)
        {
            PCheck.IsNotNullA(assembly, "assembly");

            List<IDFInfo> list = new List<IDFInfo>();
            Type[] exportedTypes = assembly.GetExportedTypes();
            Type type;
            int i = 0;
            while (i < exportedTypes.Length)
            {
                type = exportedTypes[i];
                if (Array.IndexOf(excludes, type) == -1 && IsDFClass(type))
                {
                    list.Add(DFInfo.Get(type));
                }
                i++;
            }
            return list.ToArray();
        }

        private static bool IsDFClass(Type type) { PCheck.IsNotNullA(type, "type"); return Attribute.IsDefined(type, typeof(DFClassAttribute)); }
        public ITypeDesc DFClass { get { return this.mType; } }
        /// <summary>
        /// Prints "Order (Sales order)" for Name "Order" and LogicName "Sales order", and prints
        /// just the name when the two are equal.
        /// </summary>
        public override string ToString()
        {
            if (this.Name == this.LogicName)
            {
                return this.Name;
            }
            return this.Name + " (" + this.LogicName + ")";
        }

        /// <summary>
        /// Two DFInfo objects are equal when they hold the same ITypeDesc reference, which matches
        /// GetHashCode. Any other object falls back to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            DFInfo propInfo;
            if (ReflectionUtil.TryCastType<DFInfo>(obj, out propInfo))
            {
                return propInfo.mType == this.mType;
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return this.mType.GetHashCode();
        }

        /// <summary>
        /// The result does not depend on this instance's type; the call goes straight to the static
        /// factory with dfObject.
        /// </summary>
        public IDFLiveInfo GetLiveInfo(object dfObject)
        {
            return mLiveFactory.Create(dfObject);
        }

        /// <summary>
        /// Replaces the factory for all DFInfo instances until the next ResetAll restores the
        /// default one.
        /// </summary>
        public static void RegisterLiveFactory(IDFLiveInfoFactory factory)
        {
            ResetUtil.Add(ResetAll);
            mLiveFactory = factory;
        }

        public IStringKeyedCollection<IDFField> Fields
        {
            get { return this.mFields; }
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("type", this.mType);

            info.SetType(typeof(SerialzationHelper));
        }

        private DFInfo(SerializationInfo info, StreamingContext context)
            : this((ITypeDesc)info.GetValue("type", typeof(ITypeDesc)))
        {

        }
    }

}
