/*
 * Base for settings classes whose values live in ConfigurationCenter items. Each subclass declares
 * static ConfigurationProperty fields built by the Create helpers. These register an item named
 * after the owner type and add the property to a per-type list. Init forces those fields to run
 * and then freezes each list. An instance loads every listed property into its own store on
 * construction or Refresh. SetValue checks a value and changes only that store, and Save writes
 * the store back to the items and raises the center's change event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rallevex.Utils.Collections;

namespace Rallevex.Utils.Configuration
{
    public abstract class ConfigurationObject
    {
        /// <summary>
        /// Static per-type property lists, filled by the Create helpers. CreatePropertyList
        /// supplies a new empty list for a type and asserts that the type derives from
        /// ConfigurationObject.
        /// </summary>
        private static readonly IDictionary<Type, FreezableCollection<ConfigurationProperty>> mProps = new OnLoadDictionary<Type, FreezableCollection<ConfigurationProperty>>(CreatePropertyList);
        /// <summary>
        /// Per-instance values keyed by property; nothing reaches the configuration items until
        /// Save.
        /// </summary>
        private readonly IDictionary<ConfigurationProperty, object> mPropStore = new Dictionary<ConfigurationProperty, object>();

        protected ConfigurationObject()
        {
            // Creating an instance runs the subclass's static initializers first, so its
            // properties are already in mProps when this loads them.
            Refresh();
        }

        /// <summary>
        /// 重新加载配置。
        /// </summary>
        public void Refresh()
        {
            var collection = mProps[GetType()];
            foreach (var p in collection)
            {
                // Load returns the item's stored value, or the property default when none is
                // stored.
                mPropStore[p] = p.Load();
            }
        }

        /// <summary>
        /// 读取值。
        /// </summary>
        /// <param name="property">目标 Property</param>
        /// <returns>值</returns>
        public object GetValue(ConfigurationProperty property)
        {
            return mPropStore[property];
        }

        /// <summary>
        /// 设置值。
        /// </summary>
        /// <param name="property">目标Property</param>
        /// <param name="value">值</param>
        public void SetValue(ConfigurationProperty property, object value)
        {
            // Checks run in order: null, then the declared item type, then the custom validator.
            // The store changes only when all three pass.
            if (value == null) throw new InvalidOperationException("ConfigurationProperty 不允许空值");
            property.ConfigurationItem.ValidValueType(value);
            property.Validator(this, value);
            mPropStore[property] = value;
        }

        /// <summary>
        /// 保存
        /// </summary>
        public void Save()
        {
            var collection = mProps[GetType()];
            foreach (var p in collection)
            {
                var v = mPropStore[p];
                // Values equal to the property default are saved as null, so the item keeps no
                // stored value for them.
                p.Save(v);
            }

            // The change event fires once, after all properties are written, not once per
            // property.
            ConfigurationCenter.Default.RaiseChanged();
        }

        protected static ConfigurationProperty CreateIntProperty(Type ownerType,
            string propName,
            int defaultValue = 0,
            string prompt = null,
            Action<ConfigurationObject, object> validator = null,
            Func<object> defaultValueFunc = null,
            Tuple<string, object>[] attrs = null)
        {
            return DoCreate(ownerType, propName, prompt, defaultValue, ItemDataType.Integer, validator, defaultValueFunc,
                attrs);
        }

        protected static ConfigurationProperty CreateStringProperty(Type ownerType,
            string propName,
            string defaultValue = "",
            string prompt = null,
            Action<ConfigurationObject, object> validator = null,
            Func<object> defaultValueFunc = null,
            Tuple<string, object>[] attrs = null)
        {
            return DoCreate(ownerType, propName, prompt, defaultValue, ItemDataType.String, validator, defaultValueFunc,
                attrs);
        }

        protected static ConfigurationProperty CreatePasswordProperty(Type ownerType,
            string propName,
            string defaultValue = "",
            string prompt = null,
            Action<ConfigurationObject, object> validator = null,
            Func<object> defaultValueFunc = null,
            Tuple<string, object>[] attrs = null)
        {
            var citem = CreateAndRegisterConfigurationItem(ownerType, propName, ItemDataType.String);

            // Password properties register a String item but use the subclass that encrypts on
            // save and decrypts on load.
            var property = new ConfigurationPasswordProperty(defaultValue, prompt, citem, validator ?? EmptyValidator,
                defaultValueFunc, attrs);
            mProps[ownerType].Add(property);
            return property;
        }

        protected static ConfigurationProperty CreateBoolProperty(Type ownerType,
            string propName,
            bool defaultValue = false,
            string prompt = null,
            Action<ConfigurationObject, object> validator = null,
            Func<object> defaultValueFunc = null,
            Tuple<string, object>[] attrs = null)
        {
            return DoCreate(ownerType, propName, prompt, defaultValue, ItemDataType.Bool, validator, defaultValueFunc,
                attrs);
        }

        private static ConfigurationProperty DoCreate(Type ownerType, string propName, string prompt, object defaultValue,
            ItemDataType itemDataType, Action<ConfigurationObject, object> validator, Func<object> defaultValueFunc,
            Tuple<string, object>[] attrs)
        {
            var citem = CreateAndRegisterConfigurationItem(ownerType, propName, itemDataType);

            var property = new ConfigurationProperty(defaultValue, prompt, citem, validator ?? EmptyValidator,
                defaultValueFunc, attrs);
            mProps[ownerType].Add(property);
            return property;
        }

        private static ConfigurationItem CreateAndRegisterConfigurationItem(Type ownerType,
            string propName,
            ItemDataType itemDataType)
        {
            // For owner type App.Settings and propName Timeout, the item name is
            // App.Settings.Timeout. ConfigurationProperty.Name later cuts this back to Timeout
            // after the last dot.
            var configName = ownerType.FullName + '.' + propName;
            var citem = new ConfigurationItem(configName, itemDataType);
            // Overwrite is allowed, so registering the same owner and property name again replaces
            // the earlier item.
            ConfigurationCenter.Default.Add(citem, allowOverwrite: true);
            return citem;
        }

        private static void EmptyValidator(ConfigurationObject arg1, object arg2)
        {
        }

        private static FreezableCollection<ConfigurationProperty> CreatePropertyList(Type type)
        {
            PCheck.Assert(typeof (ConfigurationObject).IsAssignableFrom(type), "{0} is not a ConfigurationObject", type);
            return new FreezableCollection<ConfigurationProperty>();
        }

        /// <summary>
        /// 返回指定类型的<see cref="ConfigurationProperty"/>列表。
        /// </summary>
        public static IEnumerable<ConfigurationProperty> GetProperties(Type type)
        {
            return mProps[type];
        }

        /// <summary>返回实现了<see cref="ConfigurationObject"/>的类型的列表。</summary>
        public static IEnumerable<Type> GetConfigurationObjects()
        {
            return mProps.Keys;
        }

        /// <summary>
        /// 初始化全部<see cref="ConfigurationObject"/>的实现。
        /// </summary>
        public static void Init()
        {
            // Scans ReflectionUtil.MyAssembiles for ConfigurationObject subclasses so that each
            // one's properties are created before its list is frozen.
            foreach (var type in ReflectionUtil.MyAssembiles.SelectMany(a => ReflectionUtil.GetTypesByBaseType(a, typeof (ConfigurationObject), false)))
            {
                var fieldInfos = type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField);
                // First throws InvalidOperationException for a subclass with no public static
                // ConfigurationProperty field. Reading one such field triggers the type's static
                // initializer, which runs all of its Create calls.
                var fieldInfo = fieldInfos.First(x => x.FieldType == typeof(ConfigurationProperty));
                try
                {
                    fieldInfo.GetValue(null);
                }
                catch (Exception e)
                {
                    // A failing static initializer surfaces from GetValue as
                    // TypeInitializationException and is wrapped with the type name.
                    throw new RallevexLibException(e, "ConfigurationObject {0} 初始化时抛出异常", type);
                }

                mProps[type].Freeze();
            }
        }
    }
}
