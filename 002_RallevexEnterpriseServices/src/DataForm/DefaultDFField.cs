/*
 * A standalone field description that needs no property descriptor: it has just a type, a name and
 * a prompt. Values are shown with DefaultDisplayFormater.Default and input is converted with
 * DefaultConvertor.Default, with no validators applied. The data kind is empty, null input is
 * allowed, and the extension properties come from CollectionUtil.GetNullDictionary.
 */
using System;
using System.Collections.Generic;

using Rallevex.Utils;
using Rallevex.Utils.TypeDescs;
using Rallevex.Utils.Collections;


namespace Rallevex.EnterpriseServices.DataForm {


    [Serializable]
    sealed class DefaultDFField : IDFFieldCore, INamedItem {


        readonly ITypeDesc mPropType;

        readonly string mName, mPrompt;


        /// <summary>
        /// The prompt defaults to the name.
        /// </summary>
        public DefaultDFField(ITypeDesc type, string name)
            : this(type, name, name) {
        }

        /// <summary>
        /// Only type and name are null-checked; the prompt is stored as given.
        /// </summary>
        public DefaultDFField(ITypeDesc type, string name, string prompt) {
            PCheck.IsNotNullA(type, "type");
            PCheck.IsNotNullA(name, "name");
            this.mName = name;
            this.mPrompt = prompt;
            this.mPropType = type;
        }


        public string DataKind {
            get { return String.Empty; }
        }

        public bool EnableNullInputUI {
            get { return true; }
        }


        public string Name {
            get { return this.mName; }
        }


        public string Prompt {
            get { return this.mPrompt; }
        }


        public string ValueToDisplayString(object fieldValue) {
            return DefaultDisplayFormater.Default.ToDisplay(fieldValue);
        }

        /// <summary>
        /// The ValidatorContext is named after the field name, while DFFieldInfo uses the prompt.
        /// </summary>
        public object ValidAndConvert(object userInput) {
            return DefaultConvertor.Default.Convert(userInput, this.mPropType, new ValidatorContext(this.mName));
        }

        public IDictionary<string, object> ExtProperties {
            get { return CollectionUtil.GetNullDictionary<string, object>(); }
        }

        public ITypeDesc FieldType {
            get { return this.mPropType; }
        }
    }

}
