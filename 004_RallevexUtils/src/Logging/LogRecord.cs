/*
 * Immutable value that holds one log entry's module name, level and message text.
 */
using Rallevex.Utils.Logging;

namespace Rallevex.Utils.Logging
{
    public struct LogRecord
    {
        public readonly string Module;
        public readonly string Message;
        public readonly LogLevel Level;

        public LogRecord(string module, LogLevel level, string message)
        {
            Module = module;
            Message = message;
            Level = level;
        }
    }
}
