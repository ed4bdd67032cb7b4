namespace Rallevex.Utils.TypeDescs
{
    /// <summary>
    /// Description of a property: its type and owner, and reading and writing its value.
    /// </summary>
    public interface IPropertyDesc : ITypeDescBase
    {
        ITypeDesc Type { get; }

        ITypeDesc Owner { get; }

        bool Writable { get; }

        object GetValue(object obj);

        void SetValue(object obj, object value);
    }
}
