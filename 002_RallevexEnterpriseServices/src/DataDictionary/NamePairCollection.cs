/*
 * Keyed collection of dictionary elements, looked up by physical name without regard to case.
 * Lookup by display name is a linear scan. In DEBUG builds, inserting an item whose display name
 * already exists fails an assertion; the base class rejects duplicate physical names in every
 * build.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Collections.Generic;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DataDictionary
{
    /// <summary>
    /// 数据库元素的物理名称与显示名称/属性名称和物理名称 
    /// </summary>
    public sealed class NamePairCollection<T> : KeyedCollection<string, T>
        where T : NamePair
    {
        /// <summary>
        /// With an invariant, case-insensitive comparer, "Orders" and "ORDERS" are the same key.
        /// </summary>
        public NamePairCollection()
            : base(StringComparer.InvariantCultureIgnoreCase)
        {
        }

        protected override string GetKeyForItem(T item)
        {
            return item.PhyName;
        }

        public T GetByDisplayName(string displayName)
        {
            T result;
            if (TryGetByDisplayName(displayName, out result))
                return result;

            // Thrown when no item has the given display name; TryGetByDisplayName returns false
            // instead.
            throw new ArgumentOutOfRangeException("displayName");
        }

        public bool TryGetByDisplayName(string displayName, out T value)
        {
            PCheck.IsNotNullA(displayName, "displayName");
            // Returns the first item in collection order whose display name matches without regard
            // to case.
            foreach (T item in this)
            {
                if (displayName.Equals(item.DisplayName, StringComparison.InvariantCultureIgnoreCase))
                {
                    value = item;
                    return true;
                }
            }

            value = null;
            return false;
        }

        public bool TryGetValue(string phyName, out T value)
        {
            // KeyedCollection creates its lookup dictionary only once an item is added, so an
            // empty collection returns false here.
            if (Dictionary == null)
            {
                value = null;
                return false;
            }

            return Dictionary.TryGetValue(phyName, out value);
        }

        protected override void InsertItem(int index, T item)
        {
            CheckNewItem(item);
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Compiled only into DEBUG builds. Elsewhere, duplicate display names are accepted without
        /// a check.
        /// </summary>
        [Conditional("DEBUG")]
        private void CheckNewItem(T item)
        {
            PCheck.Assert(item != null);
            T result;
            PCheck.Assert(!TryGetByDisplayName(item.DisplayName, out result), "插入失败，PhyName或者DisplayName在集合中已经存在(" + item + ")");
        }

        public void AddRange(IEnumerable<T> cols)
        {
            // Each Add goes through InsertItem. A rejected item stops the loop, and the items
            // added before it stay in the collection.
            foreach (var col in cols)
                Add(col);
        }
    }
}
