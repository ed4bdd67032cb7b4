using System;
using Rallevex.Utils.Collections;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2 {
    /// <summary>
    /// Mapping of one property to its column, together with its SQL roles.
    /// </summary>
    public interface IDmoFieldInfo : INamedItem {
        /// <summary>
        /// 本 field 可以作为什么类型的操作出现，初始
        /// </summary>
        DmoFieldActionFlags ActionFlags { get; }

        /// <summary>
        /// 此 field 所属的实体类
        /// </summary>
        ITypeDesc DmoClass { get; }

        /// <summary>
        /// The attribute that declared the mapping.
        /// </summary>
        FieldMapBaseAttribute FieldMapAttr { get; }
        /// <summary>
        /// Optional SQL creator that resolves its own aliases.
        /// </summary>
        IDmoFieldSqlCreator FieldSqlCreator { get; }

        /// <summary>
        /// field 的逻辑类型，假如是 int 类型，则 new DmoFieldInfo(typeof(Int))    
        /// </summary>
        ITypeDesc FieldType { get; }

        /// <summary>
        /// To decide whether a field is part of the key, test the IsKey bit of Kind.
        /// </summary>
        DmoFieldKind Kind { get; }

        /// <summary>
        /// Reads the field's value from a domain object.
        /// </summary>
        object GetValue(object obj);

        /// <summary>
        /// Writes a value into the field of a domain object.
        /// </summary>
        void SetValue(object dmoObj, object value);

        /// <summary>
        /// Converts values between the property type and the database type.
        /// </summary>
        IDmoTypeConverter TypeConverter { get; }

        /// <summary>
        /// The join conditions that lead to this field's column.
        /// </summary>
        JoinCondition[] GetJoinAttrs();

        /// <summary>
        /// The column definition for this field.
        /// </summary>
        DBColumnAttributeBase GetDbColumn();

        /// <summary>
        /// The value treated as null for this field.
        /// </summary>
        Object NullValue { get; }
    }

}
