/*
 * Handler flags; Default is zero, so a handler with it skips nothing.
 */
using System;

namespace Rallevex.EnterpriseServices.JsonRpc {
    [Flags]
    public enum RpcFlags {
        Default = 0x00,

        /// <summary>
        /// 跳过服务端默认的身份验证
        /// </summary>
        SkipAuth = 0x01
    }
}
