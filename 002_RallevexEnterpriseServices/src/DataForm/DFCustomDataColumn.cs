/*
 * Implements a column that keeps its values in the buffer inherited from DFHasDataColumn. On input
 * it converts through the trimming DefaultConvertor to its FieldType, uses the column Prompt for
 * validation messages, and then stores the result into the owning row.
 */
using System;
using Rallevex.Utils;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.DataForm
{
    [Serializable]
    public partial class DFCustomDataColumn : DFHasDataColumn, IDFDataColumn, IDFField, IDFFieldCore, INamedItem
    {
        public DFCustomDataColumn(String name, Type columnType) : base(name, columnType, null) { }

        public void ValidateAndSet(object owner, object userInput)
        {
            DFDataColumnBase.OwnerAsDataRow(owner)[this] = ValidAndConvert(userInput);
        }

        public object ValidAndConvert(object userInput)
        {
            return DefaultConvertor.Default.Convert(userInput, FieldType, new ValidatorContext(Prompt));
        }
    }
}
