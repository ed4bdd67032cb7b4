/*
 * Receives log records, flushes on request, and is disposed when done.
 */
using System;

namespace Rallevex.Utils.Logging
{
    public interface ILogHandler : IDisposable
    {
        void OnLog(LogRecord rec);

        void Flush();
    }
}
