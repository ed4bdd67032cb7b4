namespace Rallevex.Utils
{
    /// <summary>
    /// An attribute put on a class that applies to the property it names.
    /// </summary>
    public interface IOnClassPropertyAttribute
    {
        string Property { get; }
    }
}
