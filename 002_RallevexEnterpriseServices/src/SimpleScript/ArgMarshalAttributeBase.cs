using System;
using System.Reflection;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// A parameter attribute that chooses how the parameter receives its value from a script call,
    /// instead of the positional argument.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public abstract class ArgMarshalAttributeBase : Attribute
    {
        internal abstract IArgMarshal Create(ParameterInfo param);
    }
}
