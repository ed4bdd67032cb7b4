/*
 * Builds the text line for a record: an optional timestamp, the level name in brackets, the module
 * and the message.
 */
using System;

namespace Rallevex.Utils.Logging
{
    internal sealed class DefaultLogFormatter :
        ILogFormatter
    {
        private readonly bool mDisableTime;

        /// <summary>
        /// Names indexed by the numeric LogLevel value; the static constructor checks that they
        /// match the enum's names in order.
        /// </summary>
        private static readonly string[] LogLevelString;

        public DefaultLogFormatter()
            : this(disableTime: false)
        {
        }

        public DefaultLogFormatter(bool disableTime)
        {
            mDisableTime = disableTime;
        }

        #region ILogFormatter Members

        public string OnLog(string module, LogLevel level, string message)
        {
            if (mDisableTime)
            {
                // For Warning, module HTTP and message timeout this gives "[Warning] HTTP:
                // timeout".
                return "[" + LogLevelString[(int)level] + "] " + module + ": " + message;
            }
            else
            {
                // Month and day have no leading zero while hours, minutes and seconds have two
                // digits; the backslashes escape the dashes.
                return DateTimeService.Now.ToString("yyyy\\-M\\-d HH:mm:ss")
                    + " [" + LogLevelString[(int)level] + "] " + module + ": " + message;
            }
        }

        #endregion

        static DefaultLogFormatter()
        {
            LogLevelString = new [] { "Debug", "Info", "Warning", "Error", "Fail" };
            var values = (LogLevel[])Enum.GetValues(typeof(LogLevel));
            PCheck.Assert(values.Length == LogLevelString.Length);
            for (var i = 0; i < values.Length; i++)
                PCheck.Assert(values[i].ToString() == LogLevelString[i]);
        }
    }
}
