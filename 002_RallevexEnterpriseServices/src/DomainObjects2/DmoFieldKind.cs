namespace Rallevex.EnterpriseServices.DomainObjects2 {
    /// <summary>
    /// 解析 DmoClass 属性特性获得的信息
    /// </summary>
    public enum DmoFieldKind {
        /// <summary>
        /// Bit 28 is the key marker, 1 &lt;&lt; 28 = 268435456. Test whether a kind is a key with
        /// (kind &amp; IsKey) != 0.
        /// </summary>
        IsKey = 1 << 28,

        /// <summary>
        /// 普通属性
        /// </summary>
        normal = 0,

        /// <summary>
        /// No kind given: the same as normal, so a property named ID becomes the key.
        /// </summary>
        none = normal,

        /// <summary>
        /// IsKey
        /// </summary>
        key = IsKey + 2,

        /// <summary>
        /// IsKey
        /// </summary>
        identitykey = IsKey + 3,

        /// <summary>
        /// No IsKey bit, so a row version is not part of the key.
        /// </summary>
        rowVersion = 4,

        /// <summary>
        /// IsKey, entity's key
        /// </summary>
        entityKey = IsKey + 5,

        /// <summary>
        /// OneToMany, ManyToOne, ManyToMany 和 OneToOne 属性，可以前面加相应的 TableOfRow ， TableOfRowList ， TableOfObject ，TableOfObjectList，TableOfAssoAttribute
        /// </summary>
        reference = 7,

        /// <summary>
        /// IDmoFieldPlugin
        /// </summary>
        extension = 8,

        /// <summary>
        /// IsExtProperty: an extension field.
        /// </summary>
        extProperty = extension
    }
}
