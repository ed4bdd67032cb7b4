using System;

namespace Rallevex.EnterpriseServices.DataForm {
    /// <summary>
    /// there is a context for convert and validation.
    /// So, do nothing in IDFConverter.Convert
    /// </summary>
    public interface IDFValidatorContext {
        /// <summary>
        /// The field's label, for use in error messages.
        /// </summary>
        string FieldPrompt {
            get;
        }
    }
}
