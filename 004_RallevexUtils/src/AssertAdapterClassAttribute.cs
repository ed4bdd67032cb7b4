/*
 * Marks a class whose methods are scanned for equality adapters.
 */
using System;

namespace Rallevex.Utils
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AssertAdapterClassAttribute : Attribute
    {
        public AssertAdapterClassAttribute()
        {
        }
    }
}
