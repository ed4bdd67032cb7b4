using System;
using System.Runtime.Serialization;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// An error met while a script runs: an undefined variable or function, a wrong argument count,
    /// a division by zero...
    /// </summary>
    [Serializable]
    public class ExecutionException : SimpleScriptException
    {
        public ExecutionException(ErrorCode errCode, string msg)
            : base(errCode, msg)
        {
        }

        public ExecutionException(ErrorCode errCode, string msg, Exception inner)
            : base(errCode, msg, inner)
        {
        }

        protected ExecutionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
