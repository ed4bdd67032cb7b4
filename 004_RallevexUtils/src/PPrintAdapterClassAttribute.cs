using System;

namespace Rallevex.Utils
{
    /// <summary>
    /// Marks a class whose public methods are scanned for PPrint adapters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PPrintAdapterClassAttribute : Attribute
    {
    }
}
