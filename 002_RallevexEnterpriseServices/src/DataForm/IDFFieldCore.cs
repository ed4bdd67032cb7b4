using System;
using System.Collections.Generic;
using Rallevex.Utils.Collections;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DataForm {
    /// <summary>
    /// Field metadata that does not depend on any owner object.
    /// </summary>
    public interface IDFFieldCore : INamedItem {
        /// <summary>
        /// 字段的逻辑标识，为 char，date，datetime，text，number 等 
        /// </summary>
        String DataKind { get; }

        /// <summary>
        /// get display string for field value
        /// </summary>        
        String ValueToDisplayString(Object fieldValue);

        /// <summary>
        /// Whether the UI lets the user enter an empty (null) value.
        /// </summary>
        Boolean EnableNullInputUI { get; }

        /// <summary>
        /// 验证输入的字符串是否是该字段类型的 value ，如果不是抛出 DFInputInvalidException 
        /// </summary>
        object ValidAndConvert(object userInput);


        /// <summary>
        /// 设计时存放扩展属性信息
        /// </summary>
        IDictionary<String, Object> ExtProperties { get; }

        /// <summary>
        /// Label text shown for the field.
        /// </summary>
        String Prompt { get; }

        /// <summary>
        /// The field's value type.
        /// </summary>
        ITypeDesc FieldType { get; }
    }
}
