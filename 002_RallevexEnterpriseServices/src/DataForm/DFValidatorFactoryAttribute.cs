namespace Rallevex.EnterpriseServices.DataForm
{
    using Rallevex.Utils.TypeDescs;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Adds a validator to a field; a property may carry several.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
    public abstract class DFValidatorFactoryAttribute : BaseDFValidatorFactoryAttribute
    {
        /// <summary>
        /// One validator per attribute, in the order the attributes are returned.
        /// </summary>
        internal static ValidatorCollection GetValidators(IPropertyDesc prop)
        {
            List<IDFValidator> list = new List<IDFValidator>();
            foreach (BaseDFValidatorFactoryAttribute attr in prop.GetAttributes<BaseDFValidatorFactoryAttribute>())
            {
                list.Add(attr.Create());
            }
            return list.Count == 0 ? ValidatorCollection.Empty : new ValidatorCollection(list.ToArray());
        }
    }
}
