using System;

namespace Rallevex.Utils
{
    /// <summary>
    /// Marks a static method (T, T) -> bool that AssertAdapter uses to compare values of T.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class EqualAdapterAttribute : AdapterMethodAttribute
    {
    }
}
