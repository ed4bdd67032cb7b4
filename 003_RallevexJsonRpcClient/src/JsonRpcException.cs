using System;

namespace Rallevex.JsonRpc.Client
{
    /// <summary>
    /// A failed call: an error the server returned (with its code) or a reply the client can not
    /// read (code 0).
    /// </summary>
    public class JsonRpcException : Exception
    {
        private readonly int mCode;

        public JsonRpcException(string msg)
            : base(msg)
        {
        }

        public JsonRpcException(int code, string message, string detail)
            : base(message)
        {
            mCode = code;
        }

        public int Code
        {
            get { return mCode; }
        }
    }
}
