using System;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2 {
    /// <summary>
    /// Comparable, so identities can be sorted.
    /// </summary>
    public interface IDmoIdentity : IComparable {
        /// <summary>
        /// 此 Id 属于的 Class
        /// </summary>
        ITypeDesc DmoClass { get; }

        /// <summary>
        /// 包含 Id 中的字段
        /// </summary>
        PropertyHash Keys { get; }
    }
}
