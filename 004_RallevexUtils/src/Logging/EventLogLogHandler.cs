/*
 * Writes records of Warning level and above to a named Windows event log, with Error and Fail as
 * error entries and Warning as warning entries; Debug and Info records are dropped.
 */
using System;
using System.Diagnostics;

namespace Rallevex.Utils.Logging
{
    public class EventLogLogHandler :
        ILogHandler,
        IDisposable
    {
        private readonly EventLog mLogger;

        public EventLogLogHandler(string logName)
        {
            mLogger = new EventLog(logName);
        }

        public void OnLog(LogRecord rec)
        {
            // Depends on LogLevel's numeric order being Debug, Info, Warning, Error, Fail, the
            // order DefaultLogFormatter checks its names against.
            if (rec.Level < LogLevel.Warning)
                return;

            // Source is set for each record so each entry carries that record's module name.
            mLogger.Source = rec.Module;
            mLogger.WriteEntry(rec.Message, ConvertType(rec.Level));
        }

        public void Flush()
        {
            // do nothing
        }

        private static EventLogEntryType ConvertType(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Error:
                case LogLevel.Fail:
                    return EventLogEntryType.Error;

                case LogLevel.Warning:
                    return EventLogEntryType.Warning;
            }

            PCheck.UnknownEnumValue(level);
            return EventLogEntryType.Warning;
        }

        public void Dispose()
        {
            mLogger.Dispose();
        }
    }
}
