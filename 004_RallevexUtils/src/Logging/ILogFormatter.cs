/*
 * Turns a module, level and message into the text to log.
 */
namespace Rallevex.Utils.Logging
{
    public interface ILogFormatter
    {
        string OnLog(string module, LogLevel level, string message);
    }
}
