namespace Rallevex.EnterpriseServices.DataForm
{
    using System;

    /// <summary>
    /// Leaves a property out of the DataForm fields of its class, unless the flag is false.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NonDFPropertyAttribute : Attribute
    {
        private readonly bool mNonDFProperty;

        public NonDFPropertyAttribute(bool nonDFProperty = true)
        {
            mNonDFProperty = nonDFProperty;
        }

        public bool NonDFProperty
        {
            get { return mNonDFProperty; }
        }
    }
}
