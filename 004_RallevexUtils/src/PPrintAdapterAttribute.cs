using System;

namespace Rallevex.Utils
{
    /// <summary>
    /// Marks a static method (value, int width, int indent) -> string that prints its first
    /// parameter's type for PPrint.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PPrintAdapterAttribute : AdapterMethodAttribute
    {
    }
}
