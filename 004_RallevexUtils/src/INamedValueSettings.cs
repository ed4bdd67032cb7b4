using System;
using System.Collections.Generic;

namespace Rallevex.Utils
{
    public interface INamedValueSettings
    {
        IEnumerable<NameValuePair> GetPairs(Type idType);

        /// <summary>
        /// Returns null for an unknown mask.
        /// </summary>
        short[] GetMask(Type idType, string mask);

        string[] GetMasks(Type idType);

        IEnumerable<Type> GetIdTypes();
    }
}
