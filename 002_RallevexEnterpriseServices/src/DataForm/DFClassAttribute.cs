namespace Rallevex.EnterpriseServices.DataForm
{
    using System;

    /// <summary>
    /// Marks a class whose properties DFInfo describes as DataForm fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DFClassAttribute : Attribute
    {
    }
}
