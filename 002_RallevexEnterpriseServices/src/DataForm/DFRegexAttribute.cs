/*
 * Attaches a RegexValidator to a property, built from the stored pattern and null flag; each
 * Create call builds a new validator.
 */
namespace Rallevex.EnterpriseServices.DataForm
{
    using Rallevex.EnterpriseServices.DataForm.Validators;

    /// <summary>
    /// Accepts text that matches the regular expression.
    /// </summary>
    public sealed class DFRegexAttribute : DFValidatorFactoryAttribute
    {
        private readonly string mTemplate;
        private readonly bool mAllowNull;

        public DFRegexAttribute(string template, bool allowNull = true)
        {
            mTemplate = template;
            // This flag is passed to RegexValidator unchanged and defaults to true.
            mAllowNull = allowNull;
        }

        protected internal override IDFValidator Create()
        {
            return new RegexValidator(mTemplate, mAllowNull);
        }
    }
}
