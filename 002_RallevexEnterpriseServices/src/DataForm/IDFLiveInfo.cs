/*
 * Looks up a field's live info by the field's name.
 */
using System;

namespace Rallevex.EnterpriseServices.DataForm {
    public interface IDFLiveInfo {
        IDFLiveFieldInfo GetField(String name);
    }
}
