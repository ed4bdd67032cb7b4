/*
 * Bundles the display metadata of one property: prompt, display formatter, whether the UI accepts
 * null input, data kind, converter, validators and extra properties. Instances come either from
 * the attributes on a property description or from the shared Empty value. All fields are
 * read-only after construction. The constructor rejects null arguments and requires the
 * extra-property dictionary to report itself read-only.
 */
using System.Collections.Generic;
using Rallevex.Utils.Collections;
using Rallevex.Utils.TypeDescs;
using Rallevex.Utils;
using Rallevex.Json;

namespace Rallevex.EnterpriseServices.DataForm
{
	/// <summary>
	/// DFMeta对象不可修改。
	/// </summary>
	internal sealed class DFMeta
	{
        /// <summary>
        /// Empty uses empty strings, the default formatter and converter, no validators and null
        /// input enabled. Its dictionary from GetNullDictionary must pass the constructor's
        /// read-only check.
        /// </summary>
        public static readonly DFMeta Empty = new DFMeta(string.Empty, DefaultDisplayFormater.Default,
            true, string.Empty, DefaultConvertor.Default, 
            ValidatorCollection.Empty, CollectionUtil.GetNullDictionary<string, object>());

        #region [Private Constructor]

        private readonly string mPrompt;
		private readonly IDFDisplayFormater mDisplayFormater;
		private readonly bool mEnableNullInputUI;
		private readonly string mDataKind;
		private readonly ValidatorCollection mValidators;
		private readonly IDFConvertor mConvertor;
		private readonly IDictionary<string, object> mExtProperties;

		internal DFMeta(string prompt, IDFDisplayFormater displayFormater, bool enableNullInputUI, 
            string dataKind, IDFConvertor convertor, ValidatorCollection validators, IDictionary<string, object> extProperties)
		{
			PCheck.IsTrue(extProperties.IsReadOnly);
			PCheck.IsNotNullA(prompt, "prompt");
			PCheck.IsNotNullA(displayFormater, "displayFormater");
			PCheck.IsNotNullA(dataKind, "dataKind");
			PCheck.IsNotNullA(convertor, "convertor");
			PCheck.IsNotNullA(validators, "validators");
			PCheck.IsNotNullA(extProperties, "extProperties");

			mPrompt = prompt;
			mDisplayFormater = displayFormater;
			mEnableNullInputUI = enableNullInputUI;
			mDataKind = dataKind;
			mValidators = validators;
			mConvertor = convertor;
			mExtProperties = extProperties;
		}

        /// <summary>
        /// Each part comes from one attribute helper applied to prop. Every helper's result must
        /// pass the constructor's null and read-only checks, or construction fails.
        /// </summary>
        public static DFMeta GetByAttributes(IPropertyDesc prop)
        {
            return new DFMeta(
                DFPromptAttribute.Get(prop),
                DFFormatterFactoryAttribute.GetFormatter(prop),
                DFEnableNullInputUIAttribute.Get(prop),

                DFDataKindAttribute.Get(prop),
                
                DFConvertorFactoryAttribute.Get(prop),
                DFValidatorFactoryAttribute.GetValidators(prop),
                DFExtPropertyAttribute.Get(prop)
                );
        }

		#endregion

		public string Prompt
		{
			get
			{
				return mPrompt;
			}
		}

		public IDFDisplayFormater DisplayFormater
		{
			get
			{
				return mDisplayFormater;
			}
		}

		public bool EnableNullInputUI
		{
			get
			{
				return mEnableNullInputUI;
			}
		}

		public string DataKind
		{
			get
			{
				return mDataKind;
			}
		}

		public ValidatorCollection Validators
		{
			get
			{
				return mValidators;
			}
		}

		public IDFConvertor Convertor
		{
			get
			{
				return mConvertor;
			}
		}

        public IDictionary<string, object> ExtProperties
		{
			get { return mExtProperties; }
		}
	}
}
