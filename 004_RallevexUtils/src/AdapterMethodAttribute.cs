/*
 * Abstract base for method attributes that mark adapter methods, with an Inherited flag.
 */
using System;

namespace Rallevex.Utils
{
    [AttributeUsage(AttributeTargets.Method)]
    public abstract class AdapterMethodAttribute : Attribute
    {
        public bool Inherited { get; set; }
    }
}
