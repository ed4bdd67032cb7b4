/*
 * Exposes one process-wide ICacheService through static helpers once Init has installed it. Reads
 * and writes go straight to that service. Null values are stored as the Type.Missing sentinel, so
 * a cached null can be told apart from a miss. GetOrSet pairs TryGet with a double-checked lock so
 * the getter runs once per missing key. A shared counter generates unique keys and prefixes.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Rallevex.Utils.Caching
{
    /// <summary>
    /// 缓存服务器
    /// </summary>
    public static class CacheManager
    {
        static readonly Object Locker = new object();
        static string mLastInitLocation = string.Empty;
        /// <summary>
        /// NewCacheKey and NewPrefix share this counter, so they never hand out the same number;
        /// for example, after NewCacheKey returns %%RallevexLib_1, the next NewPrefix returns %2_.
        /// </summary>
        static int mCacheSurfix;
        static ICacheService mService;

        public static string NewCacheKey()
        {
            return "%%RallevexLib_" + Interlocked.Increment(ref mCacheSurfix);
        }

        public static string NewPrefix()
        {
            return "%" + Interlocked.Increment(ref mCacheSurfix) + "_";
        }


        /// <summary>
        /// 后端缓存服务器
        /// </summary>
        public static ICacheService Service
        {
            get
            {
                PCheck.IsNotNull(mService, "CacheManager尚未初始化");
                return mService;
            }
        }

        [Obsolete("Use TryGet")]
        public static Object Get(String key)
        {
            return Service.Get(key);
        }

        public static bool TryGet<T>(string key, out T result)
            where T : class
        {
            var data = Service.Get(key);
            // A null from the service means the key is absent, while the sentinel means a null was
            // cached; that case is reported as found, with a null result.
            if (null == data)
            {
                result = default(T);
                return false;
            }
            else if(ReferenceEquals(Type.Missing , data))
            {
                result = default(T);
                return true;
            }
            // The cast throws InvalidCastException if the stored object is not a T.
            result = (T)data;
            return true;
        }
        [Obsolete("use GetOrSet")]
        public static T Get<T>(string key, Func<T> creater)
        {
            T ret = (T)Get(key);
            // Here a default value counts as missing, so a creator that returns default runs again
            // on every call and nothing is stored.
            if (Equals(ret, default(T)))
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(Locker, ref lockTaken);
                    ret = (T)Get(key);
                    if (Equals(ret, default(T)))
                    {
                        ret = creater();
                        if (!Equals(ret, default(T)))
                        {
                            Add(key, ret);
                        }
                    }
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(Locker);
                }
            }
            return ret;
        }

        public static T GetOrSet<T>(string key, Func<string, T> getter)
            where T : class
        {
            T ret;
            // The key is checked once without the lock and again inside it, so a thread that
            // waited does not run the getter a second time; the one static Locker serialises
            // misses on all keys.
            if (!TryGet(key, out ret))
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(Locker, ref lockTaken);
                    if (!TryGet(key , out ret))
                    {
                        ret = getter(key);
                        // Caching null as the sentinel stops later calls from re-running the
                        // getter for the same key.
                        var val = ret ?? Type.Missing;
                        Put(key, val);
                    }
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(Locker);
                }
            }
            return ret;
        }

        public static void Put(string key, object value, Action<string , object> onRemove =null)
        {
            Service.Set(key, value ?? Type.Missing, onRemove);
        }

        [Obsolete("use put")]
        public static void Add(String key, Object val)
        {
            Service.Set(key, val, null);
        }

        [Obsolete("use put")]
        public static void Add<T>(string key, T val, Action<string, T> onRemove)
        {
            Service.Set(key, val, (k, v) => onRemove(k, (T)v));
        }

        public static void Remove(String key)
        {
            Service.Remove(key);
        }

        public static void Init(ICacheService service)
        {
            PCheck.IsNotNullA(service, "service");
            // Init succeeds only once until Reset runs; the stack trace saved below is appended to
            // the message of a second attempt to show where the first came from.
            PCheck.IsNull(mService , "CacheManager已经初始化了" + mLastInitLocation);
            mService = service;
            mLastInitLocation = new System.Diagnostics.StackTrace(true).ToString();
            ResetUtil.Add(Reset);
        }

        static void Reset()
        {
            mService = null;
            mLastInitLocation = string.Empty;
        }


    }
}
