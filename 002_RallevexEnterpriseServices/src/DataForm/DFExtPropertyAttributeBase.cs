/*
 * Abstract attribute holding one key and one value, which DFExtPropertyAttribute.Get gathers into
 * a field's map.
 */
namespace Rallevex.EnterpriseServices.DataForm
{
    using Rallevex.Utils;
    using System;

    [OnClassPropertyAttribute]
    public abstract class DFExtPropertyAttributeBase : Attribute
    {
        public abstract string Key { get; }

        public abstract object Value { get; }
    }
}
