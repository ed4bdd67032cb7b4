namespace Rallevex.Utils.Logging
{
    /// <summary>
    /// DefaultLogFormatter indexes its names by this order.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error,
        Fail
    }
}
