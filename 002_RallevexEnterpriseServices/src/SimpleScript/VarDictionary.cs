/*
 * Wraps a plain Dictionary as a variable table whose indexer getter and TryGetValue unwrap
 * OnLoadVar entries, returning their Value instead of the wrapper. Every other member, including
 * Values, enumeration, Contains and CopyTo, forwards to the inner dictionary unchanged, so those
 * paths still expose OnLoadVar objects as stored. Writes store values exactly as given, and
 * unwrapping happens only on these two reads.
 */
using System;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    internal sealed class VarDictionary : IDictionary<string, object>
    {
        readonly IDictionary<string, object> mInner = new Dictionary<string, object>();

        #region IDictionary<string,object> Members

        public void Add(string key, object value)
        {
            mInner.Add(key, value);
        }

        public bool ContainsKey(string key)
        {
            return mInner.ContainsKey(key);
        }

        public ICollection<string> Keys
        {
            get { return mInner.Keys; }
        }

        public bool Remove(string key)
        {
            return mInner.Remove(key);
        }

        public bool TryGetValue(string key, out object value)
        {
            bool r = mInner.TryGetValue(key, out value);
            // On a miss the inner TryGetValue leaves value null, and FilterValue passes null
            // through, so the caller gets null and false.
            value = FilterValue(value);
            return r;
        }

        /// <summary>
        /// Returns the Value of an OnLoadVar; any other value, including null, comes back
        /// unchanged.
        /// </summary>
        private static object FilterValue(object value)
        {
            if(value is OnLoadVar)
                return ((OnLoadVar)value).Value;
            return value;
        }

        public ICollection<object> Values
        {
            get { return mInner.Values; }
        }

        public object this[string key]
        {
            // A missing key throws KeyNotFoundException from the inner dictionary before any
            // filtering happens.
            get { return FilterValue(mInner[key]); }
            set { mInner[key] = value; }
        }

        #endregion

        #region ICollection<KeyValuePair<string,object>> Members

        public void Add(KeyValuePair<string, object> item)
        {
            mInner.Add(item);
        }

        public void Clear()
        {
            mInner.Clear();
        }

        public bool Contains(KeyValuePair<string, object> item)
        {
            return mInner.Contains(item);
        }

        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            mInner.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return mInner.Count; }
        }

        public bool IsReadOnly
        {
            get { return mInner.IsReadOnly; }
        }

        public bool Remove(KeyValuePair<string, object> item)
        {
            return mInner.Remove(item);
        }

        #endregion

        #region IEnumerable<KeyValuePair<string,object>> Members

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return mInner.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
