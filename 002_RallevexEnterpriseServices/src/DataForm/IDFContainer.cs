/*
 * A container of field editors and sensors, looked up by field name. It can push a single value to
 * the UI and make fields read-only.
 */
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.DataForm {
    /// <summary>
    /// 数据容器。例如数据表单，滚动面板等控件可以实现此接口
    /// </summary>
    public interface IDFContainer : IDFEditable {
        IEnumerable<IDFSensitive> DFSensors { get; }
        IEnumerable<IDFFieldEditor> DFFieldEditors { get; }

        void ApplyValueToUI(string dfField, object value);

        void MakeReadonly(string dfField);
        /// <summary>
        /// This overload takes the read-only state as an explicit flag.
        /// </summary>
        void MakeReadonly(string dfField, bool @readonly);

        /// <summary>
        /// Returns a single control, while FindDFControls returns all the controls for the same
        /// name.
        /// </summary>
        IDFFieldEditor FindDFControl(string dfField);

        /// <summary>
        /// 通批下可能对应于多个 DFControl
        /// </summary>
        IEnumerable<IDFFieldEditor> FindDFControls(string dfField);
        IEnumerable<IDFSensitive> FindDFSensors(string dfField);
    }
}
