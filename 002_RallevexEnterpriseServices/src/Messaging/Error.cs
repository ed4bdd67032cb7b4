/*
 * Carries the message, exception type name and stack trace of an exception back in a reply.
 * Dispatch.Process builds one from a handler's exception and sets it as the message's Error.
 */
namespace Rallevex.EnterpriseServices.Messaging
{
    /// <summary>
    /// An exception raised at the receiving end, carried back in the reply.
    /// </summary>
    public class Error
    {
        private string mMessage;
        private string mExceptionTypeName;
        private string mStackTrace;

        /// <summary>
        /// Leaves all three values null until the setters fill them.
        /// </summary>
        public Error()
        {
        }

        public Error(string message, string exceptionTypeName, string stackTrace)
        {
            mMessage = message;
            mExceptionTypeName = exceptionTypeName;
            mStackTrace = stackTrace;
        }

        public string Message
        {
            get { return mMessage; }
            set { mMessage = value; }
        }

        public string ExceptionTypeName
        {
            get { return mExceptionTypeName; }
            set { mExceptionTypeName = value; }
        }

        public string StackTrace
        {
            get { return mStackTrace; }
            set { mStackTrace = value; }
        }

        public override string ToString()
        {
            // Gives "type: message", then a newline and the stack trace. Any null part is added as
            // an empty string.
            return mExceptionTypeName + ": " + mMessage + "\n" + mStackTrace;
        }
    }
}
