using System;

namespace Rallevex.Utils.Caching
{
    public interface ICacheService
    {
        object Get(string key);

        /// <summary>
        /// onRemove (may be null) is called with the key and data when the entry expires.
        /// </summary>
        void Set(string key, object data, Action<string, object> onRemove);

        void Remove(string key);
    }
}
