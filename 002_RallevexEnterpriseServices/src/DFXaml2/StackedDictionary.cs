/*
 * Wraps a string-keyed dictionary in which each key holds either one plain value or a
 * System.Collections.Stack that Push builds and Pop drains. The indexer reads the top of a stack
 * with Peek, so a pushed value shadows earlier ones until it is popped. The two kinds do not mix:
 * setting a key that holds a stack, or pushing onto a key that holds a plain value, is reported
 * through PCheck. All other IDictionary members pass straight to the inner dictionary, so Values,
 * enumeration and Count see the Stack objects themselves, and a key whose stack is emptied by Pop
 * stays present.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DFXaml2
{
	public class StackedDictionary: IDictionary<String, Object>
    {
        readonly IDictionary<String, Object> mDict = new Dictionary<String, Object>();

		#region 常规IDictionary项目

		public void Add(string key, object value)
		{
			mDict.Add(key, value);
		}

		public bool ContainsKey(string key)
		{
			return mDict.ContainsKey(key);
		}

		public ICollection<string> Keys
		{
			get { return mDict.Keys; }
		}

		public bool Remove(string key)
		{
			return mDict.Remove(key);
		}

		public bool TryGetValue(string key, out object value)
		{
			return mDict.TryGetValue(key, out value);
		}

		public ICollection<object> Values
		{
			get { return mDict.Values; }
		}

		public object this[string key]
		{
			get
			{
				var v = mDict[key];
				// Peek leaves the value on the stack; a missing key throws from the inner
				// dictionary, and a stack already emptied by Pop makes Peek throw.
				return v is Stack ? ((Stack)v).Peek() : v;
			}
			set
			{
				object oldValue;
				if (mDict.TryGetValue(key, out oldValue)) {
					PCheck.IsFalse(oldValue is Stack, "不能对已经被Stack占据的项目重新赋值: " + key);
				}
				mDict[key] = value;
			}
		}

		public void Add(KeyValuePair<string, object> item)
		{
			mDict.Add(item);
		}

		public void Clear()
		{
			mDict.Clear();
		}

		public bool Contains(KeyValuePair<string, object> item)
		{
			return mDict.Contains(item);
		}

		public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
		{
			mDict.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return mDict.Count; }
		}

		public bool IsReadOnly
		{
			get { return mDict.IsReadOnly; }
		}

		public bool Remove(KeyValuePair<string, object> item)
		{
			return mDict.Remove(item);
		}

		public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
		{
			return mDict.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region 支持Push/Pop

		bool TryGetStack(String key, out Stack result)
		{
			Object v;
			if (this.mDict.TryGetValue(key, out v)) {
				result = v as Stack;
				PCheck.IsNotNull(result, "'" + key + "'已经是普通数据项，不能执行Push动作");
				if (result == null) {
					throw new RallevexLibException("Internal error: 9088F652-56B5-4864-B772-89DD949F38CF");
				}
				return true;
			} else {
				result = null;
				return false;
			}
		}

        public void Push(string key, object val)
        {
			Stack stack;
			// The first Push on an absent key creates its stack, so Push never fails for a new
			// key.
			if (!TryGetStack(key, out stack)) {
				stack = new Stack();
				this.mDict.Add(key, stack);
			}
			stack.Push(val);
		}

        public object Pop(string key)
        {
            Stack stack;
            if (!TryGetStack(key, out stack))
            {
                PCheck.Fail("'" + key + "'先前没有Push");
                throw new RallevexLibException("Internal error: 4D5C730F-8D14-4828-ADE1-469465E4877D");
            }
            return stack.Pop();
        }
        
        #endregion
    }
}
