/*
 * Returns the message unchanged, with no time, level or module text added.
 */
namespace Rallevex.Utils.Logging
{
    internal sealed class EmptyLogFormatter :
        ILogFormatter
    {
        #region ILogFormatter Members

        public string OnLog(string module, LogLevel level, string message)
        {
            return message;
        }

        #endregion
    }
}
