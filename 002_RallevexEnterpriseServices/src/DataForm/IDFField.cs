using System;
using Rallevex.Utils.Collections;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DataForm {
    /// <summary>
    /// Adds to the core field the operations that work on an owner object.
    /// </summary>
    public interface IDFField : IDFFieldCore, INamedItem {
        /// <summary>
        /// Validates the input and assigns it to the owner's field in one call.
        /// </summary>
        void ValidateAndSet(Object owner, Object userInput);
        /// <summary>
        /// Reads this field's value from the owner.
        /// </summary>
        object GetValue(object owner);

        /// <summary>
        /// 获取 owner 的 FieldValue 并转化成 display string
        /// </summary>		
        String ToDisplayString(Object owner);

        /// <summary>
        /// DF 信息 Meta backup
        /// </summary>
        IDFInfo DFInfo { get; }

        /// <summary>
        /// True for fields that come from extension properties rather than from the class's own
        /// members.
        /// </summary>
        Boolean IsExtProperty { get; }
    }
}
