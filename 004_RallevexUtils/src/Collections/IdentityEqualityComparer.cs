/*
 * A single shared instance per T is handed out by Get, since the constructor is private.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Rallevex.Utils.Collections
{
    /// <summary>
    /// Compares by reference, whatever Equals/GetHashCode the items override.
    /// </summary>
    public sealed class IdentityEqualityComparer<T> : IEqualityComparer<T> where T : class
    {
        private static readonly IdentityEqualityComparer<T> mDefault = new IdentityEqualityComparer<T>();

        private IdentityEqualityComparer()
        {
        }

        public static IdentityEqualityComparer<T> Get()
        {
            return mDefault;
        }

        public bool Equals(T x, T y)
        {
            return ReferenceEquals(x, y);
        }

        public int GetHashCode(T obj)
        {
            // RuntimeHelpers.GetHashCode gives the identity hash even when T overrides
            // GetHashCode, so it agrees with the ReferenceEquals test and the same object always
            // hashes alike.
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
