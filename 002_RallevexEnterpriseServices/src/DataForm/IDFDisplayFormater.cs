/*
 * Turns one field value into its display string.
 */
using System;

namespace Rallevex.EnterpriseServices.DataForm {
    public interface IDFDisplayFormater {
        String ToDisplay(Object fieldValue);
    }
}
