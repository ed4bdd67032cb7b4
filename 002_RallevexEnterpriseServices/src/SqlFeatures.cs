/*
 * Database capability bits; for example, SupportOffset|SupportLength is 3.
 */
using System;

namespace Rallevex.EnterpriseServices {
    [Flags]
    public enum SqlFeatures {
        None = 0,
        SupportOffset = 0x01,
        SupportLength = 0x02,
        SupportIdentity = 0x4,
        SupportConstraint = 0x8
    }
}
