/*
 * Carries an error code along with the message for script errors. The code survives serialization
 * because it is written as an integer under the "ErrorCode" key and read back by the deserializing
 * constructor.
 */
using System;
using System.Runtime.Serialization;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// Base of the errors a script raises while it is parsed or run; the code tells their kind.
    /// </summary>
    [Serializable]
    public class SimpleScriptException : RallevexLibException
    {
        private readonly ErrorCode mErrorCode;

        public SimpleScriptException(ErrorCode errCode, string msg)
            : base(msg)
        {
            mErrorCode = errCode;
        }

        public SimpleScriptException(ErrorCode errCode, string msg, Exception inner)
            : base(msg, inner)
        {
            mErrorCode = errCode;
        }

        protected SimpleScriptException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // This key must match the one GetObjectData writes. The enum is stored as its int
            // value, so reading it back means casting the int to ErrorCode.
            mErrorCode = (ErrorCode)info.GetInt32("ErrorCode");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ErrorCode", (int)mErrorCode);
        }

        public ErrorCode ErrorCode
        {
            get { return mErrorCode; }
        }
    }
}
