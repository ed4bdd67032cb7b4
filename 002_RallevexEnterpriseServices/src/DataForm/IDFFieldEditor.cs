/*
 * An editor for one field: set or read its value, and toggle read-only.
 */
using System;

namespace Rallevex.EnterpriseServices.DataForm {
    public interface IDFFieldEditor : IDFEditable, IDFSensitive {
        void ApplyValueToUI(object value);
        object GetValueFromUI();
        Boolean Readonly { get; set; }
    }
}
