/*
 * Writes each record's already formatted message as one line to standard error; Flush does
 * nothing, and Dispose flushes the error stream.
 */
using System;

namespace Rallevex.Utils.Logging
{
    public class ConsoleLogHandler :
        ILogHandler,
        IDisposable
    {
        #region ILogHandler Members

        public void OnLog(LogRecord rec)
        {
            Console.Error.WriteLine(rec.Message);
        }

        public void Flush()
        {
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Console.Error.Flush();
        }

        #endregion
    }
}
