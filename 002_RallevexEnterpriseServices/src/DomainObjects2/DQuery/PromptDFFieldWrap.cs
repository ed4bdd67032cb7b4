/*
 * Presents an existing field under a caller-supplied prompt. Every member except Prompt forwards
 * to the wrapped field, so name, data kind, type, null-input setting, extended properties,
 * validation and display all behave as the inner field's do.
 */
using System;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.DataForm;
using Rallevex.Utils;
using Rallevex.Utils.Collections;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    /// <summary>
    /// Serializing this wrapper also serializes the wrapped field, so the inner field's runtime
    /// type must be serializable too.
    /// </summary>
    [Serializable]
    internal sealed class PromptDFFieldWrap : IDFFieldCore, INamedItem
    {
        private readonly IDFFieldCore mInterField;
        private readonly string mPrompt;

        public PromptDFFieldWrap(IDFFieldCore field, string prompt)
        {
            mInterField = field;
            mPrompt = prompt;
        }

        public string DataKind
        {
            get { return mInterField.DataKind; }
        }

        public bool EnableNullInputUI
        {
            get { return mInterField.EnableNullInputUI; }
        }

        public string Name
        {
            get { return mInterField.Name; }
        }

        /// <summary>
        /// This is the one value the wrapper supplies itself. It is fixed at construction.
        /// </summary>
        public string Prompt
        {
            get { return mPrompt; }
        }

        public string ValueToDisplayString(object fieldValue)
        {
            return mInterField.ValueToDisplayString(fieldValue);
        }

        public object ValidAndConvert(object userInput)
        {
            return mInterField.ValidAndConvert(userInput);
        }

        public ITypeDesc FieldType
        {
            get { return mInterField.FieldType; }
        }

        public IDictionary<string, object> ExtProperties
        {
            get { return mInterField.ExtProperties; }
        }
    }
}
