/*
 * Root of the validators: holds a required error-message format and declares ValidAndConvert,
 * which each subclass implements to return the accepted value.
 */
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DataForm.Validators
{
    internal abstract class ValidatorBase
    {
        /// <summary>
        /// A format string; the subclasses shown fill {0} with the field prompt.
        /// </summary>
        private readonly string mErrorMessage;

        protected ValidatorBase(string errorMessage)
        {
            PCheck.IsNotNullA(errorMessage, "errorMessage");

            mErrorMessage = errorMessage;
        }

        public string ErrorMessage
        {
            get { return mErrorMessage; }
        }

        public abstract object ValidAndConvert(object value, IDFValidatorContext context);
    }
}
