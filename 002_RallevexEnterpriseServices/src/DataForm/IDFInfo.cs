/*
 * Metadata of a data form: name, logic name, fields keyed by string, and live info per object.
 */
using System;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.DataForm {
    public interface IDFInfo {
        IDFLiveInfo GetLiveInfo(Object dfObject);
        IStringKeyedCollection<IDFField> Fields { get; }
        String Name { get; }
        String LogicName { get; }
    }
}
