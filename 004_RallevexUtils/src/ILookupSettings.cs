using System.Collections.Generic;

namespace Rallevex.Utils
{
    public interface ILookupSettings
    {
        /// <summary>
        /// Returns null or an empty list for an unknown type.
        /// </summary>
        IList<LookupPair> GetPairs(ushort typeId);

        bool TryGetTypeID(string logicName, out ushort typeId);

        /// <summary>
        /// Type ids of every lookup list.
        /// </summary>
        IEnumerable<ushort> GetAll();
    }
}
