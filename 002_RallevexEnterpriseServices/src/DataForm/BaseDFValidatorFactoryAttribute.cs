/*
 * Abstract attribute base whose subclasses supply a DataForm validator through Create.
 */
namespace Rallevex.EnterpriseServices.DataForm
{
    using Rallevex.Utils;
    using System;

    [OnClassPropertyAttribute]
    public abstract class BaseDFValidatorFactoryAttribute : Attribute
    {
        protected internal abstract IDFValidator Create();
    }
}
