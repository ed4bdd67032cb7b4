namespace Rallevex.Utils.Collections
{
    /// <summary>
    /// An item that a string-keyed collection finds by its name.
    /// </summary>
    public interface INamedItem
    {
        string Name { get; }
    }
}
