/*
 * A serializable ApplicationException with the usual constructors. DbTableDestination.Write throws
 * it to wrap a SqlUtilException from a failed insert.
 */
using System;
using System.Runtime.Serialization;

namespace Rallevex.EnterpriseServices.DBMaintains
{
    [Serializable()]
    public sealed class InValidValueException : ApplicationException
    {
        #region Constructors

        public InValidValueException() { }

        public InValidValueException(string message) : base(message) { }

        /// <summary>
        /// Keeps the underlying exception, which is how a failed insert is rewrapped.
        /// </summary>
        public InValidValueException(string message, System.Exception inner) : base(message, inner) { }

        // This constructor is needed for serialization.
        public InValidValueException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion
    }
}
