/*
 * Holds the error member of a JSON-RPC reply as a fixed code, message and detail.
 * GetMessageForCode supplies the standard text for a code, and RequestFormatException uses it as
 * its exception message.
 */
namespace Rallevex.EnterpriseServices.JsonRpc
{
    /// <summary>
    /// The "error" member of a response: code, message and an optional detail text.
    /// </summary>
    public sealed class Error
    {
        /// <summary>
        /// All three fields are set once in the constructor. Detail may be null when the reply has
        /// no detail text.
        /// </summary>
        private readonly int mCode;
        private readonly string mMessage;
        private readonly string mDetail;

        public Error(int code, string message, string detail)
        {
            mCode = code;
            mMessage = message;
            mDetail = detail;
        }

        public int Code
        {
            get {
                return mCode;
            }
        }

        public string Message
        {
            get {
                return mMessage;
            }
        }

        public string Detail
        {
            get {
                return mDetail;
            }
        }

        /// <summary>
        /// Standard message for the error codes the runtime gives.
        /// </summary>
        public static string GetMessageForCode(int code)
        {
            // Codes 400 to 407 cover request problems and 500 a server failure. Any other code
            // gets a generic text, so 999 gives "Error 999" and the method never returns null.
            switch (code) {
                case 400:
                    return "Bad request format";
                case 401:
                    return "Not authenticated";
                case 402:
                    return "Bad parameter value";
                case 403:
                    return "Path is not an rpc method";
                case 404:
                    return "Method not found";
                case 405:
                    return "Empty request";
                case 406:
                    return "Unknown property";
                case 407:
                    return "Wrong parameter count";
                case 500:
                    return "Server error";
                default:
                    return "Error " + code;
            }
        }
    }
}
