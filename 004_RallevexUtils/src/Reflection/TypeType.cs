namespace Rallevex.Utils.Reflection
{
    /// <summary>
    /// What kind of type TypeWalker is visiting. Self, BLSelf, Class and NormalType are the
    /// spellings of the type scanners, as aliases.
    /// </summary>
    public enum TypeType
    {
        StaticClass,
        NestedClass,
        AbstractClass,
        InstanceClass,
        ValueType,
        Interface,

        Self = StaticClass,
        BLSelf = Interface,
        Class = InstanceClass,
        NormalType = InstanceClass,
    }
}
