using System;

namespace Rallevex.Utils.Configuration
{
    /// <summary>
    /// The low bits name the element type; IsList and the hashtable bit name the container.
    /// IsSwitched marks a SwitchedConfigurationItem.
    /// </summary>
    [Flags]
    public enum ItemDataType
    {
        Bool = 1,
        DateTime = 2,
        Decimal = 3,
        Integer = 4,
        String = 5,

        IsList = 0x10,
        BoolList = Bool | IsList,
        DateTimeList = DateTime | IsList,
        DecimalList = Decimal | IsList,
        IntegerList = Integer | IsList,
        StringList = String | IsList,

        BoolHashtable = Bool | 0x20,
        DateTimeHashtable = DateTime | 0x20,
        DecimalHashtable = Decimal | 0x20,
        IntegerHashtable = Integer | 0x20,
        StringHashtable = String | 0x20,

        IsSwitched = 0x100,
        SwitchedContainerFlag = IsSwitched,
    }
}
