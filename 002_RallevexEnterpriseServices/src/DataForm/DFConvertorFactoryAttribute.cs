/*
 * Defines the attributes that choose the value converter DataForm uses for a property: subclasses
 * implement Create, and Get resolves a property to a converter.
 */
namespace Rallevex.EnterpriseServices.DataForm
{
    using Rallevex.Utils;
    using Rallevex.Utils.TypeDescs;
    using System;

    [OnClassPropertyAttribute]
    public abstract class DFConvertorFactoryAttributeBase : Attribute
    {
        protected internal abstract IDFConvertor Create();
    }

    /// <summary>
    /// 指示DataForm如何转换属性值
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public abstract class DFConvertorFactoryAttribute : DFConvertorFactoryAttributeBase
    {
        /// <summary>
        /// The lookup is by the base type, so any DFConvertorFactoryAttributeBase subclass counts;
        /// with none present, the default converter attribute's factory is used.
        /// </summary>
        internal static IDFConvertor Get(IPropertyDesc prop)
        {
            DFConvertorFactoryAttributeBase attr = prop.GetAttribute<DFConvertorFactoryAttributeBase>();
            return (attr ?? DFDefaultConverterAttribute.Default).Create();
        }
    }
}
