using System.Collections.Generic;

namespace Rallevex.Utils.TypeDescs
{
    /// <summary>
    /// Description of a type: its kind, its properties by name, and how to create an instance.
    /// </summary>
    public interface ITypeDesc : ITypeDescBase
    {
        string FullName { get; }

        TypeKind Kind { get; }

        bool AllowNull { get; }

        IDictionary<string, IPropertyDesc> Properties { get; }

        object CreateInstance();

        ITypeDesc UnWrapNullable();

        ITypeDesc WrapNullable();
    }
}
