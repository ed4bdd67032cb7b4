/*
 * Checks that a form field's string value matches a regular expression, returning the value
 * unchanged on success. Constructors chain down to the three-argument one, which by default allows
 * null and uses the default message. Setting Template rebuilds the compiled Regex that
 * ValidAndConvert later uses.
 */
using System.Text.RegularExpressions;
using Rallevex.Json;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DataForm.Validators
{
    /// <summary>
    /// 正则表达式验证器
    /// </summary>
    internal sealed class RegexValidator : NullableValidator, IDFValidator
    {
        /// <summary>
        /// The {0} placeholder receives the field prompt when validation fails.
        /// </summary>
        public const string DefaultErrorMessage = "'{0}'输入格式不正确";

        //正则表达式模板
        private string mTemplate;
        //正则表达式
        private Regex mRegex;

        /// <summary>
        /// 构造一个允许为空的验证器
        /// </summary>
        public RegexValidator()
            : this(string.Empty) { }

        /// <summary>
        /// 构造一个允许为空的验证器
        /// </summary>
        /// <param name="template">正则表达式模板</param>
        public RegexValidator(string template)
            : this(template, true) { }

        /// <summary>
        /// 构造一个验证器
        /// </summary>
        /// <param name="template">正则表达式模板</param>
        /// <param name="allowNull">是否允许为空</param>
        public RegexValidator(string template, bool allowNull)
            : this(template, allowNull, RegexValidator.DefaultErrorMessage) { }

        /// <summary>
        /// 构造一个验证器
        /// </summary>
        /// <param name="template">正则表达式模板</param>
        /// <param name="allowNull">是否允许为空</param>
        /// <param name="errorMessage">验证错误提示信息模板</param>
        public RegexValidator(string template, bool allowNull, string errorMessage)
            : base(errorMessage, allowNull)
        {
            // The parameterless constructor passes an empty pattern, which passes this check and
            // matches any string.
            PCheck.IsNotNullA(template, "template");

            this.Template = template;
        }

        /// <summary>
        /// 获取或设置验证正则表达式
        /// </summary>
        public string Template
        {
            get { return mTemplate; }
            set
            {
                mTemplate = value;
                // Each assignment compiles a new Regex, so later validations use the new pattern.
                mRegex = new Regex(value, RegexOptions.Compiled);
            }
        }

        public override object ValidAndConvert(object value, IDFValidatorContext context)
        {
            // When the base null handling reports the value as handled, the pattern is never
            // applied.
            if (HandleNull(value, context))
                return value;

            PCheck.Assert(value is string, "RegexValidation只对string类型有效");

            // IsMatch finds a match anywhere unless the pattern is anchored, so "\d+" accepts
            // "ab1".
            if (mRegex.IsMatch((string)value))
                return value;

            throw new DFValidationException(string.Format(ErrorMessage, context.FieldPrompt));
        }
    }
}
