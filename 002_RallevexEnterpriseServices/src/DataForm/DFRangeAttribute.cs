namespace Rallevex.EnterpriseServices.DataForm
{
    using Rallevex.EnterpriseServices.DataForm.Validators;

    /// <summary>
    /// Accepts numbers from min to max, both included. Attribute arguments can't be decimal, so the
    /// bounds are given as double.
    /// </summary>
    public sealed class DFRangeAttribute : DFValidatorFactoryAttribute
    {
        private readonly double mMin;
        private readonly double mMax;
        private readonly bool mAllowNull;

        public DFRangeAttribute(double min, double max, bool allowNull = true)
        {
            mMin = min;
            mMax = max;
            mAllowNull = allowNull;
        }

        protected internal override IDFValidator Create()
        {
            return new RangeValidator((decimal)mMin, (decimal)mMax, mAllowNull);
        }
    }
}
