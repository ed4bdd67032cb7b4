/*
 * Change kinds as bit flags, so Insert|Update is 3; no member is zero.
 */
using System;

namespace Rallevex.EnterpriseServices.DomainObjects2.Notification {
    [Flags]
    public enum OpTypes {
        Insert = 0x01,
        Update = 0x02,
        Delete = 0x04,
        LostSync = 0x08,
        ReSync = 0x10
    }
}
