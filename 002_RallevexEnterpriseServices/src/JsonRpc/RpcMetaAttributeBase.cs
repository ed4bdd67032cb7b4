/*
 * Base for metadata attributes on RPC methods. A method may carry several of them, and overriding
 * methods do not inherit them.
 */
using System;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.JsonRpc {
    [AttributeUsageAttribute(AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
    public abstract class RpcMetaAttributeBase : MetadataAttributeBase { }
}
