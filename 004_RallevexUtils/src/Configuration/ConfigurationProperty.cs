/*
 * One setting of a ConfigurationObject, tied to a ConfigurationItem. It supplies a default,
 * checked against the item type on each read, along with a prompt, an editor name and free-form
 * attributes. It also converts values on their way to and from the item. Save stores null for a
 * value equal to the default, and Load turns a null stored value back into the default.
 */
using System;
using System.Collections.Generic;
using Rallevex.Utils.Collections;

namespace Rallevex.Utils.Configuration
{
    /// <summary>
    /// 表示一个Cofiguration Property。
    /// <para>一个<see cref="ConfigurationObject"/>包含多个这样的Property</para>
    /// </summary>
    public class ConfigurationProperty
    {
        internal readonly ConfigurationItem ConfigurationItem;


        internal readonly Action<ConfigurationObject, object> Validator;
        private readonly Func<object> mDefaultValueFunc;
        private readonly IDictionary<string, object> Attrs;
        private readonly string mPrompt;

        internal ConfigurationProperty(object defaultValue, string prompt, ConfigurationItem configurationItem, Action<ConfigurationObject, object> validator, Func<object> defaultValueFunc, Tuple<string, object>[] attrs)
        {
            this.ConfigurationItem = configurationItem;
           
            this.Validator = validator;
            // Without a factory, the fixed default is captured. DafaultValue evaluates the factory
            // on every read.
            this.mDefaultValueFunc = defaultValueFunc ?? (() => defaultValue);
            this.Attrs = CreateAttrs(attrs);
            // Name reads ConfigurationItem, so that field must be set before this line.
            this.mPrompt = prompt ?? this.Name;
        }

        public object DafaultValue
        {
            get
            {
                var v = mDefaultValueFunc();
                ConfigurationItem.ValidValueType(v);
                return v;
            }
        }

        public virtual string Editor
        {
            get {  return (string)Attrs.Get("Editor", null); }
        }

        public string Prompt
        {
            get { return mPrompt; }
        }

        public string Name
        {
            get
            {
                var fullName = this.ConfigurationItem.Name;
                // For App.Settings.Timeout the last dot is at index 12, and the result is Timeout.
                // A name without a dot gives -1 + 1 = 0 and is returned whole.
                return fullName.Substring(fullName.LastIndexOf('.') + 1);
            }
        }

        public Type Type
        {
            get { return ConfigurationItem.DotnetType; }
        }

        internal void Save(object val)
        {
            ConfigurationItem.Value = ValueTo(val);
        }

        internal object Load()
        {
            return ValueFrom() ?? DafaultValue;
        }

        protected virtual object ValueFrom()
        {
            return ConfigurationItem.Value;
        }

        protected virtual object ValueTo(object val)
        {
            // Equals(object, object) compares with the type's own Equals, so a boxed 5 matches a
            // default of 5.
            return Equals(val, DafaultValue) ? null : val;
        }

        private static IDictionary<string, object> CreateAttrs(Tuple<string,object>[] attrs)
        {
            if (attrs == null) return CollectionUtil.GetNullDictionary<string, object>();
            var d = new Dictionary<string, object>(attrs.Length);
            foreach (var item in attrs)
            {
                // Dictionary.Add throws ArgumentException when two attributes share a name.
                d.Add(item.Item1, item.Item2);
            }
            return d;
        }

        /// <summary>
        /// 返回此Property的指定Attribute的值。
        /// </summary>
        public object GetAttr(string attrName)
        {
            try
            {
                return Attrs[attrName];
            }
            catch (KeyNotFoundException)
            {
                // Rethrown with the item name and attribute name so the missing attribute can be
                // traced.
                throw new KeyNotFoundException(string.Format("\"{0}\"上没有定义\"{1}\"Attribute", ConfigurationItem.Name, attrName));
            }
        }

        public object GetAttr(string attrName, object defaultValue)
        {
            object value;
            if (Attrs.TryGetValue(attrName, out value)) return value;
            return defaultValue;
        }

    }
}
