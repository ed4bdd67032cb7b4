/*
 * Mirrors the converter factory attributes for display formatters: GetFormatter finds a
 * DFFormatterFactoryAttributeBase on the property by the base type, or falls back to
 * DFDefaultDisplayFormatterAttribute.Default, then calls Create on it.
 */
namespace Rallevex.EnterpriseServices.DataForm
{
    using Rallevex.Utils;
    using Rallevex.Utils.TypeDescs;
    using System;

    [OnClassPropertyAttribute]
    public abstract class DFFormatterFactoryAttributeBase : Attribute
    {
        protected internal abstract IDFDisplayFormater Create();
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public abstract class DFFormatterFactoryAttribute : DFFormatterFactoryAttributeBase
    {
        internal static IDFDisplayFormater GetFormatter(IPropertyDesc prop)
        {
            DFFormatterFactoryAttributeBase attr = prop.GetAttribute<DFFormatterFactoryAttributeBase>();
            return (attr ?? DFDefaultDisplayFormatterAttribute.Default).Create();
        }
    }
}
