/*
 * Provides a serializable exception with constructors for a plain message, an inner exception, or
 * composite-format text with arguments. The protected constructor is the one used when an instance
 * is deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace Rallevex.Utils
{
    /// <summary>
    /// Base of the library's exceptions.
    /// </summary>
    [Serializable]
    public class RallevexLibException : Exception
    {
        public RallevexLibException()
        {
        }

        public RallevexLibException(string message)
            : base(message)
        {
        }

        public RallevexLibException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Arguments are passed through string.Format, so ("'{0}' failed", "x") gives "'x' failed".
        /// </summary>
        public RallevexLibException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }

        public RallevexLibException(Exception inner, string format, params object[] args)
            : base(string.Format(format, args), inner)
        {
        }

        protected RallevexLibException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
