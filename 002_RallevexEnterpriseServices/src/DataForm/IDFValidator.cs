/*
 * Validates a value and returns it converted, given the field's context.
 */
namespace Rallevex.EnterpriseServices.DataForm {
    public interface IDFValidator {
        object ValidAndConvert(object value, IDFValidatorContext context);
    }
}
