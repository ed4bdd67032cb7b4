/*
 * Drops every record and does nothing on flush or dispose; Log holds one before Init and after
 * ShutDown or Reset.
 */
using System;

namespace Rallevex.Utils.Logging
{
    internal sealed class EmptyHandler :
        ILogHandler,
        IDisposable
    {
        #region ILogHandler Members

        public void OnLog(LogRecord record)
        {
        }

        public void Flush()
        {
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }
}
