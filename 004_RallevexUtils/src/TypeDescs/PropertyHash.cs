using System;
using System.Collections;
using System.Collections.Generic;

namespace Rallevex.Utils.TypeDescs
{
    /// <summary>
    /// Property values by property name, such as the key values of an identity. Two hashes are
    /// equal when they hold the same names with equal values, in any order. After MarkReadOnly
    /// nothing more can be added, so a hash code taken from the content stays valid.
    /// </summary>
    [Serializable]
    public sealed class PropertyHash : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> mValues;
        private bool mReadOnly;

        public PropertyHash(int capacity)
        {
            mValues = new Dictionary<string, object>(capacity);
        }

        public void Add(string name, object value)
        {
            if (mReadOnly)
                throw new RallevexLibException("PropertyHash已经是只读的，不能再添加'{0}'", name);
            mValues.Add(name, value);
        }

        public object this[string name]
        {
            get { return mValues[name]; }
        }

        public void MarkReadOnly()
        {
            mReadOnly = true;
        }

        public override bool Equals(object obj)
        {
            PropertyHash other = obj as PropertyHash;
            if (other == null || other.mValues.Count != mValues.Count)
                return false;
            foreach (KeyValuePair<string, object> kv in mValues)
            {
                object value;
                if (!other.mValues.TryGetValue(kv.Key, out value) || !Equals(kv.Value, value))
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            // Summed, so the order of the entries does not matter.
            int result = 0;
            foreach (KeyValuePair<string, object> kv in mValues)
                result += kv.Key.GetHashCode() ^ (kv.Value == null ? 0 : kv.Value.GetHashCode());
            return result;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return mValues.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
