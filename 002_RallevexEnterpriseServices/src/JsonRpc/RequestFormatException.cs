using System;

namespace Rallevex.EnterpriseServices.JsonRpc
{
    /// <summary>
    /// A request that cannot be read or dispatched; Code is the error code of the reply.
    /// </summary>
    public sealed class RequestFormatException : Exception
    {
        private readonly int mCode;

        public RequestFormatException(int code)
            : base(Error.GetMessageForCode(code))
        {
            mCode = code;
        }

        public int Code
        {
            get {
                return mCode;
            }
        }
    }
}
