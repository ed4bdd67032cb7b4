/*
 * Passes each log record, flush and dispose on to a list of handlers, in the order they were
 * added, so several outputs can sit behind the single handler that Log holds.
 */
using System;
using System.Collections.Generic;

namespace Rallevex.Utils.Logging
{
    public class CompositeLogHandler :
        ILogHandler,
        IDisposable
    {
        private readonly List<ILogHandler> mHandlers;

        /// <summary>
        /// expectedHandlers only sets the list's starting capacity; more handlers can still be
        /// added.
        /// </summary>
        public CompositeLogHandler(int expectedHandlers)
        {
            mHandlers = new List<ILogHandler>(expectedHandlers);
        }

        public void Add(ILogHandler handler)
        {
            mHandlers.Add(handler);
        }

        #region "ILogHandler Members"

        public void OnLog(LogRecord rec)
        {
            mHandlers.ForEach(x => x.OnLog(rec));
        }

        public void Flush()
        {
            mHandlers.ForEach(x => x.Flush());
        }

        #endregion

        #region "IDisposable Members"
        public void Dispose()
        {
            mHandlers.ForEach(x => x.Dispose());
        }

        #endregion
    }
}
