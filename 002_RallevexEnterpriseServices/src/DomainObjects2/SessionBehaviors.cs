using System;

namespace Rallevex.EnterpriseServices.DomainObjects2 {
    /// <summary>
    /// Values are bits, so NoTransaction | DisableDispose = 5.
    /// </summary>
    [Flags]
    public enum SessionBehaviors {
        /// <summary>
        /// Default behavior.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// don't create transaction
        /// </summary>
        NoTransaction = 0x01,

        /// <summary>
        /// no snapshot and cache
        /// </summary>
        [Obsolete("现在所有的Session都不带ModifyTrack功能，直接删除这个枚举")]
        NoModifyTrack = 0x02,

        /// <summary>
        /// don't auto dispose
        /// </summary>
        DisableDispose = 0x04
    }
}
