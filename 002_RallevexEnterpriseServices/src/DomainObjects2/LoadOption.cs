using System;

namespace Rallevex.EnterpriseServices.DomainObjects2 {
    /// <summary>
    /// Options for loading a domain object.
    /// </summary>
    public enum LoadOption {
        /// <summary>
        /// Load with no options.
        /// </summary>
        None,
        /// <summary>
        /// Useless now, just deleted
        /// </summary>
        [Obsolete("Useless now, just deleted")]
        DisableTrack = 0x01
    }
}
