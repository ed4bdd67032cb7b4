using System.Collections.Generic;

namespace Rallevex.Utils.Collections
{
    /// <summary>
    /// A list whose items can also be looked up by name.
    /// </summary>
    public interface IStringKeyedCollection<T> : IList<T>
    {
        T this[string key] { get; }

        bool Contains(string key);

        bool TryGetValue(string key, out T item);
    }
}
