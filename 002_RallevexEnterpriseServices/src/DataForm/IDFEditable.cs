/*
 * Moves a data object's values into the UI and back out, and validates input.
 */
using System;

namespace Rallevex.EnterpriseServices.DataForm {
    public interface IDFEditable {
        void ApplyToUI(Object dfObject);
        void GetFromUI(Object dfObject);
        void ValidInput();
    }
}
