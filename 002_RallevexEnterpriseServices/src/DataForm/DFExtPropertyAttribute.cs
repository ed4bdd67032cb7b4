/*
 * Declares key-value extension properties on a property, with one attribute per pair. Get gathers
 * every attribute derived from DFExtPropertyAttributeBase on the property into one map.
 */
namespace Rallevex.EnterpriseServices.DataForm
{
    using Rallevex.Utils.Collections;
    using Rallevex.Utils.TypeDescs;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// One extension property of a field, given as a key and a value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class DFExtPropertyAttribute : DFExtPropertyAttributeBase
    {
        private readonly string mKey;
        private readonly object mValue;

        public DFExtPropertyAttribute(string key, object value)
        {
            mKey = key;
            mValue = value;
        }

        public override string Key
        {
            get { return mKey; }
        }

        public override object Value
        {
            get { return mValue; }
        }

        /// <summary>
        /// A read-only map of every extension property of the field.
        /// </summary>
        internal static IDictionary<string, object> Get(IPropertyDesc prop)
        {
            Dictionary<string, object> dict = null;
            // Uses the indexer rather than Add, so a repeated key keeps the value of whichever
            // attribute GetAttributes yields last.
            foreach (DFExtPropertyAttributeBase attr in prop.GetAttributes<DFExtPropertyAttributeBase>())
            {
                // The dictionary is created lazily, so a property without extension attributes
                // allocates nothing.
                if (dict == null)
                {
                    dict = new Dictionary<string, object>();
                }
                dict[attr.Key] = attr.Value;
            }
            if (dict == null)
            {
                // With no attributes, the dictionary from CollectionUtil.GetNullDictionary is
                // returned instead of an empty read-only wrapper.
                return CollectionUtil.GetNullDictionary<string, object>();
            }
            return new ReadOnlyDictionary<string, object>(dict);
        }
    }
}
