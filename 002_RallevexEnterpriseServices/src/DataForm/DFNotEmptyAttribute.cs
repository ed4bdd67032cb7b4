/*
 * Attaches a not-empty check to a property as one of its DataForm validators.
 */
namespace Rallevex.EnterpriseServices.DataForm
{
    using Rallevex.EnterpriseServices.DataForm.Validators;

    /// <summary>
    /// Rejects empty input, LookupValue.Empty included.
    /// </summary>
    public sealed class DFNotEmptyAttribute : DFValidatorFactoryAttribute
    {
        protected internal override IDFValidator Create()
        {
            // Hands back NotEmptyValidator.Default instead of constructing a validator.
            return NotEmptyValidator.Default;
        }
    }
}
