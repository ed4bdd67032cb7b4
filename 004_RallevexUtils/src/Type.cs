/*
 * Keeps typeof(T) in a static field, one per closed Type<T>, so it is read as Type<T>.V.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Rallevex.Utils
{
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface")]
    public static class Type<T>
    {
        public static readonly Type V = typeof(T);
    }
}
