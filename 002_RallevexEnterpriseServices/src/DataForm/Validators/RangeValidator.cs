/*
 * Checks that a numeric value lies within an inclusive decimal range, after NullableValidator has
 * decided how nulls are handled. Nulls are allowed unless the caller passes allowNull false.
 */
using Rallevex.Utils;
using System;
using System.Globalization;

namespace Rallevex.EnterpriseServices.DataForm.Validators
{
    internal sealed class RangeValidator : NullableValidator, IDFValidator
    {
        public const string DefaultErrorMessage = "'{0}'值必须在{1}在{2}之间";

        private readonly decimal mMin;
        private readonly decimal mMax;

        public RangeValidator(decimal min, decimal max)
            : this(min, max, true)
        { }

        public RangeValidator(decimal min, decimal max, bool allowNull)
            : this(min, max, allowNull, DefaultErrorMessage)
        { }

        public RangeValidator(decimal min, decimal max, bool allowNull, string errMsg)
            : base(errMsg, allowNull)
        {
            this.mMin = min;
            this.mMax = max;
        }

        public decimal Min
        {
            get { return this.mMin; }
        }

        public decimal Max
        {
            get { return this.mMax; }
        }

        public override object ValidAndConvert(object value, IDFValidatorContext context)
        {
            // An allowed null returns here, before any numeric conversion is tried.
            if (HandleNull(value, context))
                return value;

            decimal? num = getValue(value);
            // Bounds are inclusive: with Min 1 and Max 10, both 1 and 10 pass and 10.5 fails. A
            // value that is not IConvertible gives null and is passed through unchecked.
            if (num == null || (num >= Min && num <= Max))
                return value;

            throw new DFValidationException(string.Format(
                ErrorMessage, context.FieldPrompt, Min, Max));
        }

        private static decimal? getValue(object value)
        {
            // Text is not parsed as a number here, so a value such as "5" must not reach this
            // validator.
            PCheck.IsFalse(value is string, "能够被RangeValidator校验的必须是数值类型");

            IConvertible c = value as IConvertible;
            if (c == null)
                return null;

            PCheck.IsNotNull(c, "能够被RangeValidator校验的必须是数值类型");
            // The invariant culture keeps the conversion independent of the current thread's
            // locale.
            return c.ToDecimal(CultureInfo.InvariantCulture);
        }
    }
}
