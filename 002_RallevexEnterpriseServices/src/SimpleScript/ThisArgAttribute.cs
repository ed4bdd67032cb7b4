using System;
using System.Reflection;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// Marks the first parameter of a built-in type method as the value the method is called on.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class ThisArgAttribute : Attribute
    {
        public static bool IsDefined(ParameterInfo parameter)
        {
            return Attribute.IsDefined(parameter, typeof(ThisArgAttribute));
        }
    }
}
