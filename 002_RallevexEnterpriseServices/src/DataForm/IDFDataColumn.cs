/*
 * A column of a DFDataTable, indexed by DFDataRow. It carries a Sum value, per-value and sum
 * formatters, and position-based insert, remove and capacity operations.
 */
using System;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.DataForm {
    public interface IDFDataColumn : IDFField, IDFFieldCore, INamedItem {
        object this[DFDataRow row] { get; set; }
        Object Sum { get; set; }
        void SetCapacity(int capacity);
        void Insert(int pos);
        void Remove(int pos);

        void SetOwner(DFDataTable owner);

        /// <summary>
        /// Prompt and DataKind add setters to the getters inherited from IDFFieldCore.
        /// </summary>
        String Prompt { get; set; }

        String DataKind { get; set; }
        Func<object, string> OnFormat { get; set; }
        Func<object, string> OnFormatSum { get; set; }
    }
}
