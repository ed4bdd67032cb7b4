/*
 * Caches one shared zero-length array for each element type T.
 */
namespace Rallevex.Utils
{
    public static class Array<T>
    {
        public static readonly T[] Empty = new T[0];
    }
}
