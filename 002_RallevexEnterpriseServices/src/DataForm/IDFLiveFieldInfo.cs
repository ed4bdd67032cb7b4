/*
 * The visibility and editability of one field for a specific object.
 */
using System;

namespace Rallevex.EnterpriseServices.DataForm {
    public interface IDFLiveFieldInfo {
        Boolean Visible { get; }
        Boolean Editable { get; }
    }
}
