using System;
using System.Runtime.Serialization;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// Raised by the script's own "error" statement; the message is the statement's value.
    /// </summary>
    [Serializable]
    public sealed class ErrorStatementException : SimpleScriptException
    {
        public ErrorStatementException(string msg)
            : base(ErrorCode.ErrorStatement, msg)
        {
        }

        private ErrorStatementException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
