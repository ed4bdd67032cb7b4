/*
 * Binds configuration-enabled objects to named items in the default configuration center by
 * reflection. Register scans a type's public instance properties whose type implements
 * IConfigurationItemRef and resolves a dotted name for each from the item and class attributes. It
 * caches the property/name pairs per type under a lock and publishes one item per property to
 * ConfigurationCenter.Default. Fill registers the object's runtime type, then passes each cached
 * name to the ref object held in the matching property, so those properties must already hold
 * instances when Fill runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Rallevex.Utils.Collections;
using Rallevex.EnterpriseServices;

namespace Rallevex.Utils.Configuration
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ConfigurationEnabledAttribute : Attribute
    {
        public string Prefix { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigurationItemAttribute : Attribute
    {
        public string RelativeName { get; set; }
        public string AbsoluteName { get; set; }

        public bool Inherited { get; set; }
        public Type EnumType { get; set; }
        public string SwitchedVarName { get; set; }

        /// <summary>
        /// AbsoluteName wins outright; otherwise the name is the prefix, a dot, and RelativeName or
        /// else the property name. For example, prefix "app" with a property Timeout and neither
        /// name set gives "app.Timeout".
        /// </summary>
        internal string ResolveName(string ns, PropertyInfo prop)
        {
            return AbsoluteName ?? ns + '.' + (RelativeName ?? prop.Name);
        }
    }

    /// <summary>
    /// Items are keyed by Name, so adding a second item with the same name throws, as
    /// KeyedCollection does for duplicate keys.
    /// </summary>
    internal sealed class ConfigurationItemCollection : KeyedCollection<string, BaseConfigurationItem>
    {
        protected override string GetKeyForItem(BaseConfigurationItem item)
        {
            return item.Name;
        }
    }

    public static class ConfigurationUtil
    {
        /// <summary>
        /// Maps each registered type to its scanned (property, full config name) pairs; it is
        /// written only inside lock (cache) in Register and cleared by the callback Register gives
        /// to ResetUtil.
        /// </summary>
        static readonly Dictionary<Type, IEnumerable<Tuple<PropertyInfo, string>>> cache = new Dictionary<Type, IEnumerable<Tuple<PropertyInfo, string>>>();

        private static string GetConfigName(Type t, PropertyInfo p)
        {
            var attr = ResolveItemAttr(p);
            var prefix = ResolvePrefix(t ,p , attr);
            return attr.ResolveName(prefix, p);
        }
        
        public static void Fill(object obj)
        {
            Type type = obj.GetType();

            PCheck.Assert(type.IsDefined(typeof(ConfigurationEnabledAttribute), true),
                "Configuration Enabled class {0} not marked with ConfigurationEnabledAttribute", type);

            Register(type);

            // A type with no config-ref properties is never cached, so Get falls back to an empty
            // sequence and nothing is initialised.
            var props = cache.Get(type, Enumerable.Empty<Tuple<PropertyInfo, string>>());
            foreach (var kv in props)
            {
                ((IConfigurationItemRef)kv.Item1.GetValue(obj, null)).Init(kv.Item2);
            }
        }

        static bool IsConfigRef(PropertyInfo p)
        {
            return Type<IConfigurationItemRef>.V.IsAssignableFrom(p.PropertyType);
        }

        private static string ResolvePrefix(Type t, PropertyInfo p, ConfigurationItemAttribute attr)
        {
            // Inherited takes the prefix from the class that declares the property rather than
            // from the runtime type; that declaring class then needs its own
            // ConfigurationEnabledAttribute, or GetConfigurationEnabledAtt throws.
            return attr.Inherited ? GetPrefix(p.DeclaringType) : GetPrefix(t);
        }

        private static string GetPrefix(Type t)
        {
            // Without an explicit Prefix the type's full name is used, so type Foo.Bar and
            // property Timeout give "Foo.Bar.Timeout".
            return GetConfigurationEnabledAtt(t).Prefix ?? t.FullName;
        }

        static ConfigurationEnabledAttribute GetConfigurationEnabledAtt(Type t)
        {
            ConfigurationEnabledAttribute att = t.EGetAttribute<ConfigurationEnabledAttribute>();
            if (att == null)
            {
                throw new RallevexLibException("[Configuration] 类型'{0}'上没有定义ConfigurationEnabled", t.FullName);
            }
            return att;
        }

        static ConfigurationItemAttribute ResolveItemAttr(PropertyInfo p)
        {
            // An unmarked property gets a default attribute: its name comes from the property, its
            // prefix from the runtime type, and it has no enum type and is not switched.
            return p.EGetAttribute<ConfigurationItemAttribute>() ?? new ConfigurationItemAttribute();
        }

        public static void Register(Type t)
        {
            ResetUtil.Add(()=>cache.Clear());
            lock (cache)
            {
                if (cache.ContainsKey(t)) return;

                var recs = ScanRecs(t).ToArray();
                if (recs.Length != 0)
                {
                    cache.Add(t, recs);
                    foreach (var kv in recs)
                    {
                        var itemType = ItemDataTypeUtil.ItemRefToItemDataType(kv.Item1.PropertyType);
                        var att = ResolveItemAttr(kv.Item1);
                        var enumType = att.EnumType;
                        var name = kv.Item1.GetLogicName();
                        BaseConfigurationItem item;
                        // A SwitchedVarName selects a SwitchedConfigurationItem carrying that
                        // variable name; otherwise a plain ConfigurationItem is built. Both get
                        // the data type derived from the ref type, the enum type, the logic name
                        // and the property's metadata.
                        if (att.SwitchedVarName != null)
                        {
                            item = new SwitchedConfigurationItem(kv.Item2, itemType, att.SwitchedVarName, enumType, name, MetadataAttributeBase.ResolveMetadatas(kv.Item1));
                        } else
                        {
                            item = new ConfigurationItem(kv.Item2, itemType, enumType, name, MetadataAttributeBase.ResolveMetadatas(kv.Item1));
                        }
                        
                        ConfigurationCenter.Default.Update(item);
                    }
                }
            }
        }

        private static IEnumerable<Tuple<PropertyInfo, string>> ScanRecs(Type t)
        {
            return t
                    .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(IsConfigRef)
                    .Select(x => new Tuple<PropertyInfo, string>(x, GetConfigName(t, x)));
        }
    }
}
