using System;

namespace Rallevex.EnterpriseServices.DomainObjects2 {
    /// <summary>
    /// 定本 DmoFieldAction 指定的 field 被用于一个 select ，insert 等操作时的具体操作，如使用此字段作为 where 条件或作为 orderby 的条件
    /// </summary>
    [Flags]
    public enum DmoFieldActionFlags {
        /// <summary>
        /// No operations allowed. Test each action with a bit mask.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// 此字段可以作为 Select 列出现
        /// </summary>
        AsSelect = 0x01,

        /// <summary>
        /// 此字段可以作为 Insert 出现
        /// </summary>
        AsInsert = 0x02,

        /// <summary>
        /// 此字段可以作为 update 出现
        /// </summary>
        AsUpdate = 0x04,

        /// <summary>
        /// The same as AsUpdate.
        /// </summary>
        Update = AsUpdate,

        /// <summary>
        /// 此字段可以作为 where 出现
        /// </summary>
        AsKey = 0x08,

        /// <summary>
        /// The field's column is reached through a join.
        /// </summary>
        NeedJoin = 0x10,

        /// <summary>
        /// 此字段没有对就的 Column ，例如是一个占位的 ？
        /// </summary>
        NoColumn = 0x020,

        /// <summary>
        /// for AsReadyonlyField
        /// </summary>
        Readonly = 0x40,

        /// <summary>
        /// The field is written by inserts only.
        /// </summary>
        InsertOnly = 0x80
    }
}
