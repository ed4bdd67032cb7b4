/*
 * Abstract attribute saying whether a field accepts empty input; DFEnableNullInputUIAttribute.Get
 * reads it.
 */
namespace Rallevex.EnterpriseServices.DataForm
{
    using Rallevex.Utils;
    using System;

    [OnClassPropertyAttribute]
    public abstract class DFEnableNullInputUIAttributeBase : Attribute
    {
        public abstract bool EnableNullInputUI { get; }
    }
}
