/*
 * Defines a buffered column built from an IDFFieldCore. Its .NET type and extended properties are
 * taken from the field at construction. Prompt, data kind and display format default to the
 * field's. Input is validated and converted by the field before being stored into the owning row.
 */
using System;
using Rallevex.Utils;
using Rallevex.Utils.Collections;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DataForm
{
    [Serializable]
    sealed class DFDataColumn : DFHasDataColumn, IDFDataColumn, IDFField, IDFFieldCore, INamedItem
    {
        private readonly IDFFieldCore mDFField;

        public DFDataColumn(string name,IDFFieldCore dfField) : base(name,dfField.FieldType.NeedDotNetType(),dfField.ExtProperties)
        {
            PCheck.IsNotNullA(name, "name");
            mDFField = dfField;
            // The null-input flag is copied once here, so later changes on the field are not seen
            // by this column.
            EnableNullInputUI = dfField.EnableNullInputUI;
        }

        protected override string DefaultPrompt
        {
            get
            {
                return mDFField.Prompt;
            }
        }
        protected override string DefaultDataKind
        {
            get
            {
                return mDFField.DataKind;
            }
        }
        protected override Func<object,string> DefaultFormat
        {
            get
            {
                return mDFField.ValueToDisplayString;
            }
        }

        public object ValidAndConvert(object userInput)
        {
            return mDFField.ValidAndConvert(userInput);
        }

        public void ValidateAndSet(object owner,object userInput)
        {
            DFDataColumnBase.OwnerAsDataRow(owner)[this] = ValidAndConvert(userInput);
        }
    }


}
