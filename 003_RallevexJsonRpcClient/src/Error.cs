/*
 * An immutable error record holding a numeric code, a message and detail text.
 */
namespace Rallevex.JsonRpc.Client
{
    sealed class Error
    {
        readonly int mCode;
        readonly string mMessage;
        readonly string mDetail;

        public Error(int code, string message, string detail)
        {
            mCode = code;
            mMessage = message;
            // A null detail becomes an empty string, so Detail is never null.
            mDetail = detail ?? string.Empty;
        }

        public int Code { get { return mCode; } }
        public string Message { get { return mMessage; } }
        public string Detail { get { return mDetail; } }
    }
}
