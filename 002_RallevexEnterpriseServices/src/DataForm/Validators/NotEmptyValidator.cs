/*
 * Rejects null and an empty LookupValue by throwing a DFValidationException whose message is
 * formatted with the field prompt; any other value is returned unchanged.
 */
using Rallevex.Utils;
using System;

namespace Rallevex.EnterpriseServices.DataForm.Validators
{
    /// <summary>
    /// 验证不能为空，LookupValue.Empty被视为空
    /// </summary>
    internal sealed class NotEmptyValidator : ValidatorBase, IDFValidator
    {
        public const string DefaultErrorMessage = "'{0}'输入不能为空";

        private NotEmptyValidator()
            : this(DefaultErrorMessage)
        {
        }

        public NotEmptyValidator(string msg)
            : base(msg)
        {
        }

        public override object ValidAndConvert(object value, IDFValidatorContext context)
        {
            PCheck.IsNotNullA(context, "context");

            // Helper.IsNull is tried first, and a value that is not a LookupValue never counts as
            // empty in the second check.
            if (Helper.IsNull(value) || IsLookupValueNull(value))
                throw new DFValidationException(
                    string.Format(ErrorMessage, context.FieldPrompt));

            return value;
        }

        private static bool IsLookupValueNull(object value)
        {
            LookupValue? lv = value as LookupValue?;
            if (lv != null && lv.Value.Equals(LookupValue.Empty))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shared instance with the default message, reachable only here because the parameterless
        /// constructor is private.
        /// </summary>
        public static NotEmptyValidator Default = new NotEmptyValidator();
    }
}
