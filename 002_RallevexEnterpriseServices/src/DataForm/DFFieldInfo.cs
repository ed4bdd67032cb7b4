/*
 * Describes one property of a data-form class. DFInfo builds it from a property descriptor and the
 * DFMeta read from that property's attributes, which supply the data kind, prompt, formatter,
 * convertor and validators. Values are read and written through the property descriptor. Display
 * strings either come from the formatter or are handed to a redirect field. User input passes
 * through the convertor and then each validator in turn before it is stored. On serialization only
 * the owning class and the field name are written, and deserialization resolves them back to the
 * field of the cached DFInfo.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Runtime.Serialization;

using Rallevex.Utils;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DataForm {


    [Serializable]
    public sealed class DFFieldInfo : IDFField, ISerializable {


        #region serialzation support

        [Serializable]
        sealed class DFFieldSerializationHelper : ISerializable, IObjectReference {


            readonly ITypeDesc mDFClass;

            readonly string mDFField;


            DFFieldSerializationHelper(SerializationInfo info, StreamingContext context) {
                this.mDFClass = (ITypeDesc)info.GetValue("Class", typeof(ITypeDesc));
                this.mDFField = info.GetString("Name");
            }

            /// <summary>
            /// This type is only ever created by deserialization, so asking it to serialize itself
            /// throws.
            /// </summary>
            void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
                throw new RallevexLibException("dotnet runtime engine error");
            }

            public object GetRealObject(StreamingContext context) {
                return Rallevex.EnterpriseServices.DataForm.DFInfo.Get(this.mDFClass).Fields[this.mDFField];
            }
        }


        #endregion


        /// <summary>
        /// Prefix for lookup-value data kinds; the constructor appends a DFLookupTypeIDAttribute
        /// type ID to it.
        /// </summary>
        public const string LookupValueDataKindPrefix = "LV_";

        public const string LookupSetDataKindPrefix = "LS_";


        readonly bool mIsExtProperty;

        readonly IPropertyDesc mPropDesc;

        readonly IDFDisplayFormater mDisplayFormater;

        readonly IDFConvertor mConvertor;

        /// <summary>
        /// Name of another field in the same DFInfo whose display string replaces this one's. It is
        /// null when the property has no DFDisplayRedirectoAttribute.
        /// </summary>
        readonly string mRedirectField;

        /// <summary>
        /// Validators from meta. ValidAndConvert runs them in collection order, each on the
        /// previous result.
        /// </summary>
        internal readonly ValidatorCollection mValidators;

        readonly DFInfo mDFInfo;

        private readonly string mName, mPrompt, mDataKind;

        private readonly bool mEnableNullInputUI;

        private readonly IDictionary<string, object> mExtProperties;

        public IPropertyDesc PropertyDesc {
            get { return this.mPropDesc; }
        }

        /// <summary>
        /// Owner is stored without a null check. Only propDesc and meta are checked.
        /// </summary>
        internal DFFieldInfo(DFInfo owner, IPropertyDesc propDesc, DFMeta meta) {
            PCheck.IsNotNullA(propDesc, "propInfo");
            PCheck.IsNotNullA(meta, "meta");

            DFDisplayRedirectoAttribute redirect;
            if (DFDisplayRedirectoAttribute.TryGet(propDesc, out redirect)) {
                this.mRedirectField = redirect.DFFieldName;
            }

            this.mDFInfo = owner;
            this.mIsExtProperty = propDesc.IsDefined<ExtPropertyStore.IsExtPropertyAttribute>();
            this.mPropDesc = propDesc;
            this.mName = propDesc.Name;
            this.mDataKind = meta.DataKind;
            // An explicit data kind from meta wins. Otherwise a lookup attribute on a property
            // whose type kind is infer yields "LV_" + TypeID, e.g. TypeID 5 gives "LV_5".
            if (this.mDataKind.Length == 0) {
                var attr = propDesc.GetAttribute<DFLookupTypeIDAttribute>();
                if (attr != null) {
                    if (propDesc.Type.Kind == TypeKind.infer) {
                        this.mDataKind = LookupValueDataKindPrefix + attr.TypeID;
                    }
                }
            }
            this.mEnableNullInputUI = meta.EnableNullInputUI;
            this.mExtProperties = meta.ExtProperties;
            this.mDisplayFormater = meta.DisplayFormater;
            this.mConvertor = meta.Convertor;
            this.mValidators = meta.Validators;
            this.mPrompt = meta.Prompt;
            // With no prompt the raw property name is used unprocessed, so a property "Amount"
            // gets prompt "Amount". Only a non-empty prompt goes through ProcessResString.
            if (this.mPrompt.Length == 0) {
                this.mPrompt = this.mName;
            }
            else {
                this.mPrompt = DataFormUtil.ProcessResString(this.mPrompt);
            }
        }


        public IDFInfo DFInfo {
            get { return this.mDFInfo; }
        }

        IDFInfo IDFField.DFInfo {
            get { return this.DFInfo; }
        }


        public string Name {
            get { return this.mName; }
        }

        public string Prompt {
            get { return this.mPrompt; }
        }

        public string DataKind {
            get { return this.mDataKind; }
        }

        public bool EnableNullInputUI {
            get { return this.mEnableNullInputUI; }
        }

        public IDictionary<string, object> ExtProperties {
            get { return this.mExtProperties; }
        }



        public object GetValue(object dfObject) {
            PCheck.IsNotNullA(dfObject, "dfObject");
            return this.mPropDesc.GetValue(dfObject);
        }


        /// <summary>
        /// A redirect hands the whole call, with the same dfObject, to the named field, so that
        /// field's own redirect is followed too. Without one, a null property value displays as an
        /// empty string.
        /// </summary>
        public string ToDisplayString(object dfObject) {
            if (this.mRedirectField != null) {
                return this.DFInfo.Fields[this.mRedirectField].ToDisplayString(dfObject);
            }
            return this.ValueToDisplayString(this.GetValue(dfObject));
        }


        /// <summary>
        /// Null never reaches the formatter; every other value is formatted by the DFMeta
        /// formatter.
        /// </summary>
        public string ValueToDisplayString(object val) {
            if (val == null) {
                return String.Empty;
            }
            return this.mDisplayFormater.ToDisplay(val);
        }

        /// <summary>
        /// On a read-only property the input is ignored: it is neither converted nor validated, and
        /// nothing is thrown.
        /// </summary>
        public void ValidateAndSet(object dfObject, object userInput) {
            if (this.mPropDesc.Writable) {
                var val = this.ValidAndConvert(userInput);
                this.PropertyDesc.SetValue(dfObject, val);
            }
        }

        public ITypeDesc FieldType {
            get { return this.PropertyDesc.Type; }
        }

        /// <summary>
        /// The ValidatorContext carries the prompt for messages. The convertor must return null or
        /// a value whose exact type is the property type with Nullable unwrapped; an int? property
        /// must receive a boxed int, otherwise the assertion fails. Each validator may then replace
        /// the value, and the last result is returned. Exceptions from the convertor or validators
        /// propagate to the caller.
        /// </summary>
        public object ValidAndConvert(object userInput) {
            var context = new ValidatorContext(this.Prompt);
            var val = this.mConvertor.Convert(userInput, this.PropertyDesc.Type, context);
            PCheck.Assert(val == null || TypeDesc.Get(val.GetType()) == this.PropertyDesc.Type.UnWrapNullable(), "{0} {1} {2} {3}", this.mConvertor, userInput, this.PropertyDesc.Type.Name, this.Name);
            foreach (IDFValidator validator in this.mValidators) {
                val = validator.ValidAndConvert(val, context);
            }
            return val;
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("Class", this.mDFInfo.DFClass);
            info.AddValue("Name", this.mPropDesc.Name);

            info.SetType(typeof(DFFieldSerializationHelper));
        }

        /// <summary>
        /// True when the property carries ExtPropertyStore.IsExtPropertyAttribute.
        /// </summary>
        public bool IsExtProperty
        {
            get { return this.mIsExtProperty; }
        }
    }

}
