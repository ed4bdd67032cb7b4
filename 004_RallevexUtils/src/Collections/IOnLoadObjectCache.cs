namespace Rallevex.Utils.Collections
{
    /// <summary>
    /// A cache whose indexer loads and keeps the value of a key it does not hold yet.
    /// </summary>
    public interface IOnLoadObjectCache<TKey, TValue>
    {
        TValue this[TKey key] { get; }

        void Remove(TKey key);

        void Clear();

        void Add(TKey key, TValue value);
    }
}
