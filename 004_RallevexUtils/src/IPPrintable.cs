namespace Rallevex.Utils
{
    /// <summary>
    /// An object that PPrint prints as the object ToPPrintable returns.
    /// </summary>
    public interface IPPrintable
    {
        object ToPPrintable();
    }
}
