using System;

namespace Rallevex.EnterpriseServices.ExtPropertyStore
{
    /// <summary>
    /// "扩展属性"的特性类型，用以标示一个属性定义为扩展属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IsExtPropertyAttribute : Attribute
    {
    }
}
