/*
 * Keeps a one-to-one mapping between keys and values in two Hashtables, one from key to value and
 * one from value to key, so either side can be looked up directly. Every mutator updates both
 * tables together. Values is read from the reverse table's keys, and the Hashtable indexer returns
 * null for anything missing.
 */
using System.Collections;

namespace Rallevex.Utils.Collections
{
    /// <summary>
    /// 双向键值对
    /// </summary>
    public class TwoWayHashtable
    {
        #region Data Members

        private readonly Hashtable forwardTable;
        private readonly Hashtable backwardTable;

        #endregion

        #region Constructors

        /// <summary>
        /// TwoWayHash构造函数。 
        /// </summary>
        public TwoWayHashtable()
        {
            forwardTable = new Hashtable();
            backwardTable = new Hashtable();
        }

        #endregion

        #region Operations

        /// <summary>
        /// 添加键值对。
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        public void Add(object key, object value)
        {
            // Hashtable.Add throws ArgumentException on a key already present, and the reverse Add
            // throws the same way on a value already in use.
            forwardTable.Add(key, value);
            backwardTable.Add(value, key);
        }

        /// <summary>
        /// 按键移除键值对。
        /// </summary>
        /// <param name="key">键</param>
        public void RemoveByKey(object key)
        {
            object value = forwardTable[key];

            forwardTable.Remove(key);
            // A missing key reads as null, so only the forward Remove runs, and it does nothing
            // for an absent key.
            if (value != null)
                backwardTable.Remove(value);
        }

        /// <summary>
        /// 按值移除键值对。
        /// </summary>
        /// <param name="value">值</param>
        public void RemoveByValue(object value)
        {
            object key = backwardTable[value];
            // An unknown value gives a null key, and nothing is removed.
            if (key != null)
                RemoveByKey(key);
        }

        /// <summary>
        /// 清空。
        /// </summary>
        public void Clear()
        {
            forwardTable.Clear();
            backwardTable.Clear();
        }

        #endregion

        #region Properties

        /// <summary>
        /// 键集合。
        /// </summary>
        public ICollection Keys
        {
            get
            {
                return forwardTable.Keys;
            }
        }

        /// <summary>
        /// 值集合。
        /// </summary>
        public ICollection Values
        {
            get
            {
                return backwardTable.Keys;
            }
        }

        /// <summary>
        /// 索引器。
        /// </summary>
        public object this[object key]
        {
            get
            {
                return forwardTable[key];
            }
            set
            {
                object oldValue = forwardTable[key];
                // The old value's reverse entry is dropped first, so the previous value no longer
                // maps back to this key.
                if (oldValue != null)
                    backwardTable.Remove(oldValue);
                forwardTable[key] = value;
                backwardTable[value] = key;
            }
        }

        #endregion

        #region Custom extensions

        /// <summary>
        /// 按值查找键。
        /// </summary>
        /// <param name="value">值</param>
        /// <returns>键</returns>
        public object GetKeyByValue(object value)
        {
            return backwardTable[value];
        }

        /// <summary>
        /// 按值设键（修改键值妥时使用）。
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="newKey">新键</param>
        public void SetKeyByValue(object value, object newKey)
        {
            // The value must already be present. Its current key is looked up and removed from the
            // forward table before newKey is added, and Hashtable.Remove throws on a null key.
            forwardTable.Remove(backwardTable[value]);
            forwardTable.Add(newKey, value);
            backwardTable[value] = newKey;
        }

        #endregion
    }

}
