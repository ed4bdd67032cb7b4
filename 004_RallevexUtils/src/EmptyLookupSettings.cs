using System.Collections.Generic;

namespace Rallevex.Utils
{
    /// <summary>
    /// Knows no lookup type; used until Init gives real settings.
    /// </summary>
    public sealed class EmptyLookupSettings : ILookupSettings
    {
        public IList<LookupPair> GetPairs(ushort typeId)
        {
            return null;
        }

        public bool TryGetTypeID(string logicName, out ushort typeId)
        {
            typeId = 0;
            return false;
        }

        public IEnumerable<ushort> GetAll()
        {
            return new ushort[0];
        }
    }
}
