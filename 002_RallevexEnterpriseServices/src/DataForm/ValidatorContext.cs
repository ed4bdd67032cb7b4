/*
 * Supplies the field prompt that validators put into their error messages; the prompt is required
 * and fixed at construction.
 */
using Rallevex.Utils;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DataForm
{
    internal sealed class ValidatorContext : IDFValidatorContext
    {
        private readonly string mPrompt;

        public ValidatorContext(string prompt)
        {
            PCheck.IsNotNullA(prompt, "prompt");

            mPrompt = prompt;
        }

        public string FieldPrompt
        {
            get { return mPrompt; }
        }
    }
}
