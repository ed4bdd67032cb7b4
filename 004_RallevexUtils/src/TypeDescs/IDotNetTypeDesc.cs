using System;

namespace Rallevex.Utils.TypeDescs
{
    /// <summary>
    /// A type description backed by a .NET type.
    /// </summary>
    public interface IDotNetTypeDesc : ITypeDesc
    {
        Type Type { get; }
    }
}
