namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// An error as a value (a cell whose formula failed), with its kind and message.
    /// </summary>
    internal sealed class ErrorRec
    {
        private readonly ErrorValue mValue;
        private readonly string mMessage;

        public ErrorRec(ErrorValue value, string message)
        {
            mValue = value;
            mMessage = message;
        }

        public ErrorValue Value
        {
            get { return mValue; }
        }

        public string Message
        {
            get { return mMessage; }
        }

        /// <summary>
        /// The form a saved sheet reads back: "#DivByZero!", "#Error!"...
        /// </summary>
        public override string ToString()
        {
            return "#" + mValue + "!";
        }
    }
}
