/*
 * Base for validators that may accept nulls: subclasses call HandleNull first and stop validating
 * when it returns true.
 */
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DataForm.Validators
{
    internal abstract class NullableValidator : ValidatorBase
    {
        private readonly bool mAllowNull;

        protected NullableValidator(string errorMessage, bool allowNull)
            : base(errorMessage)
        {
            mAllowNull = allowNull;
        }

        public bool AllowNull
        {
            get { return mAllowNull; }
        }

        /// <summary>
        /// Returns true for an allowed null and false for a non-null value that still needs
        /// checking, and throws when the value is null but AllowNull is false.
        /// </summary>
        protected bool HandleNull(object value, IDFValidatorContext context)
        {
            PCheck.IsNotNullA(context, "context");

            if (Helper.IsNull(value))
            {
                if (!AllowNull)
                    throw new DFValidationException(
                        string.Format("'{0}'不允许输入空值", context.FieldPrompt));

                return true;
            }

            return false;
        }
    }
}
