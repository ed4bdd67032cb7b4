namespace Rallevex.Utils
{
    /// <summary>
    /// A named metadata value, grouped by catalog.
    /// </summary>
    public interface IMetadata
    {
        string Catalog { get; }

        string Name { get; }

        object Value { get; }
    }
}
