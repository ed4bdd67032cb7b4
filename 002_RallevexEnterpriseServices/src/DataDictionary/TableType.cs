/*
 * Bit flags for table kinds, so userTable|userView, which is 3, means both.
 */
using System;

namespace Rallevex.EnterpriseServices.DataDictionary {
    [Flags]
    public enum TableType {
        None = 0,
        userTable = 0x01,
        userView = 0x02
    }
}
