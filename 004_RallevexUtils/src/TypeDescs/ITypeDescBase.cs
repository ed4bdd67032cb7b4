using System;
using System.Collections.Generic;

namespace Rallevex.Utils.TypeDescs
{
    /// <summary>
    /// What type and property descriptions share: a name and attribute lookup.
    /// </summary>
    public interface ITypeDescBase
    {
        string Name { get; }

        bool IsDefined<T>() where T : Attribute;

        T GetAttribute<T>() where T : Attribute;

        IEnumerable<T> GetAttributes<T>() where T : Attribute;
    }
}
