namespace Rallevex.Utils.TypeDescs
{
    /// <summary>
    /// Kind of a described type. The primitive members equal System.TypeCode (DotNetTypeDesc
    /// casts a TypeCode to TypeKind). Other spellings used by callers are aliases.
    /// </summary>
    public enum TypeKind
    {
        Empty = 0,
        Object = 1,
        DBNull = 2,
        Boolean = 3,
        Char = 4,
        SByte = 5,
        Byte = 6,
        Int16 = 7,
        UInt16 = 8,
        Int32 = 9,
        UInt32 = 10,
        Int64 = 11,
        UInt64 = 12,
        Single = 13,
        Double = 14,
        Decimal = 15,
        DateTime = 16,
        String = 18,
        Money = 19,
        NamedValue = 20,
        LookupValue = 21,
        Guid = 22,
        ByteArray = 23,
        // Kinds that DotNetTypeDesc never reports.
        Enum = 24,
        DBString = 25,
        Code = 26,
        Xml = 27,
        Port = 28,

        Bool = Boolean,
        Short = Int16,
        SmallInt = Int16,
        Int = Int32,
        Integer = Int32,
        Long = Int64,
        BigInt = Int64,
        Float = Single,
        Text = String,
        Bytes = ByteArray,
        EtRelated = LookupValue,
        infer = LookupValue,
    }
}
