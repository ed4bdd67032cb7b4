using System.Collections;

namespace Rallevex.EnterpriseServices.DomainObjects2 {
    /// <summary>
    /// A list of domain objects that also tracks their changes, as the value of a one-to-many
    /// property or a collection attached to a session.
    /// </summary>
    public interface IDmoList : IList, IDmoContainer {
    }
}
