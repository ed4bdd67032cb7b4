using System;
using System.Runtime.Serialization;

namespace Rallevex.EnterpriseServices.DataForm
{
    /// <summary>
    /// Serializable so a validation failure can cross remoting or app-domain boundaries.
    /// </summary>
    [Serializable]
    public class DFValidationException : Rallevex.Utils.RallevexLibException
    {
        public DFValidationException()
        {
        }

        public DFValidationException(string message)
            : base(message)
        {
        }

        public DFValidationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Required by binary serialization to rebuild the exception; base state is restored by
        /// RallevexLibException.
        /// </summary>
        protected DFValidationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
