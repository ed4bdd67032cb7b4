/*
 * Keeps cache entries in an in-memory IDictionary, with optional per-key removal callbacks held in
 * a second dictionary. Set replaces any earlier entry and Remove drops an entry silently; only
 * ExpiredRemove runs the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rallevex.Utils.Caching
{ 
    public sealed class HashtableCacheService : ICacheService
    {
        public HashtableCacheService()
            :this(new Hashtable())
        {
        }
        public HashtableCacheService(IDictionary hashtable)
        {
            PCheck.IsNotNullA(hashtable, "hashtable");
            mHash = hashtable;
            mOnRemoveHash = new Dictionary<string, Action<string, object>>();
        }
        public void Set(String key, Object data, Action<string, object> onRemove)
        {
            if (data == null) throw new ArgumentNullException("data");
            
            // Removing first lets Add succeed for an existing key; the old entry's callback is
            // dropped without being called.
            Remove(key);
            
            mHash.Add(key, data);
            
            if(onRemove != null)
                mOnRemoveHash.Add(key, onRemove);
        }
        public void Remove(String key)
        {
            mHash.Remove(key);
            if (key != null)
                mOnRemoveHash.Remove(key);
        }
        /// <summary>
        /// 触发onRemove动作
        /// </summary>
        public void ExpiredRemove(string key)
        {
            if (!mHash.Contains(key)) return;

            var ret = mHash[key];
            mHash.Remove(key);
            
            Action<string,object> onRemove;
            // Both entries are gone before the callback runs, so the callback sees the key as
            // already removed.
            if (mOnRemoveHash.TryGetValue(key, out onRemove))
            {
                mOnRemoveHash.Remove(key);
                onRemove(key , ret);
            }
        }
        public Object Get(String key)
        {
            if (mHash.Contains(key))
                return mHash[key];
            // Null signals a miss, which is why Set rejects null data.
            return null;
        }

        readonly IDictionary mHash;
        readonly Dictionary<string, Action<string, object>> mOnRemoveHash;
    }
}
